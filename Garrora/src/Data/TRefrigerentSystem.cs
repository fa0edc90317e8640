/*
 * Models one refrigerant system as a database record. Its fields are filled by LoadDataSpecific,
 * edited through setters that each pass propertyChangeChecks before calling afterPropertyChanged,
 * and written back by UpdateSpecific. Related data (refrigerant type, company, location address,
 * two allocation lists, equipment, documents, action lists, jobs and two reminder link containers)
 * is loaded on first read and reused until its matching _CACHED flag is cleared. Charge, CO2
 * tonnes, the recommended leak test interval and the next leak test and warranty dates are derived
 * from those lists and fields. Setters that affect reminder dates raise TriggerReminderCalc, which
 * UpdateSpecific consumes after saving the row and its children. Static GetList overloads build
 * instances from SQL, including systems linked to another object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Core.Exceptions;
using System.ComponentModel;
using Garrora;
using Garrora.Search;
using System.Runtime.Serialization;
using Garrora.Data.X;
using System.Data.Common;
using Garrora.Interfaces;


namespace Garrora.Data
{
    /// <summary>
    /// Data contract serialization is opt-in, so only the members marked DataMember here are
    /// serialized: ActionListsCompleteStored, InitialCharge, PlantLocation, Description and
    /// RefrigerentTypeID.
    /// </summary>
    [DataContract]
    public class TRefrigerentSystem : TBase, IHasRefrigerentTransactions, IBase, IIsPrintable, IHasLocationAddressGrouping, IHasEquipment, IHasDocuments, IHasReminderNotificationDescriptor, IIsSyncable, IHasActionLists, IRemoteCustomerIsolation, IRemoteSiteIsolation
    {
        /// <summary>
        /// Looked up once when the type is initialised. It names the table in every SQL statement
        /// and serves as the origin or foreign table for allocations, documents, action lists,
        /// linkers and reminder containers.
        /// </summary>
        public static string DatabaseTableName = Garrora.TConst.ObjectMetadata[typeof(TRefrigerentSystem)].DatabaseTable;
        public static string FriendlyName = Garrora.TConst.ObjectMetadata[typeof(TRefrigerentSystem)].FriendlyName;


		#region The constructors

		/// <summary>
		/// Sets only the base flag UseINotifyPropertyChanged and reads nothing. GetList(string)
		/// uses this constructor and then fills each instance from a row with LoadData.
		/// </summary>
		public TRefrigerentSystem()
		{
			UseINotifyPropertyChanged = true;
		}

		/// <summary>
		/// Sets the instance table name before any read, and only reads from the database when
		/// ItemID is positive. With 0 or a negative ID the object stays unread.
		/// </summary>
		public TRefrigerentSystem(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
            _databaseTableName = DatabaseTableName;
		    if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        #endregion

        #region The variables and properties

        #region data accessor for general table columns
        #region actionlists
        private List<TActionList> _ActionLists;
        [GarroraCacheFlag()]
        public bool ActionLists_CACHED = false;

        /// <summary>
        /// Worked out on every read by TActionList.CalcCompletePercent from the current
        /// ActionLists, so reading it loads the action lists if they are not cached yet.
        /// UpdateSpecific writes this value into the ActionListsCompleteStored column.
        /// </summary>
        public Nullable<int> ActionListsCompletePercent
        {
            get
            {
                return TActionList.CalcCompletePercent(ActionLists);
            }
        }

        /// <summary>
        /// Loaded once for this table and ID, with this object passed as owner. UpdateSpecific
        /// later walks this same cached list to add, update or delete entries, so edits must be
        /// made on the list instance returned here.
        /// </summary>
        public List<TActionList> ActionLists
        {
            get
            {
                if (ActionLists_CACHED == false)
                {
                    _ActionLists = TActionList.GetList(DatabaseTableName, ID, this, false);
                    ActionLists_CACHED = true;
                }
                return _ActionLists;
            }
        }

        private Nullable<int> _ActionListsCompleteStored;
        /// <summary>
        /// Holds the percentage as last saved, as read by LoadDataSpecific. It is not recalculated
        /// here, so it can differ from ActionListsCompletePercent until the next save.
        /// </summary>
        [DataMember()]
        public Nullable<int> ActionListsCompleteStored
        {
            get
            {
                return _ActionListsCompleteStored;
            }
            set
            {

                // We do not allow this value to be altered manually.
            }
        }

        /// <summary>
        /// In-memory flag only. Neither LoadDataSpecific nor UpdateSpecific reads or writes it.
        /// </summary>
        public bool IsSendToAll { get; set; }

        #endregion
        #endregion

        #region data accessor for custom table columns specific to this class

        #region Document Name

        /// <summary>
        /// Built from Reference alone. For example, Reference "R12" gives "RefrigerationSystem
        /// R12", and a null Reference gives "RefrigerationSystem " with a trailing space.
        /// </summary>
        public string OutputFilename
        {
            get
            {
                return string.Format("RefrigerationSystem {0}", Reference);
            }
        }
        #endregion
        #endregion

        #region SyncableInterface

        /// <summary>
        /// Fixed source tag, so reminders built from this object are classed as refrigerant system
        /// reminders.
        /// </summary>
        public eReminderSource ReminderSource
        {
            get
            {
                return eReminderSource.RefrigerantSystem;
            }
        }

        /// <summary>
        /// Start of the warranty reminder: the commissioning date plus WarrantyPeriod months, minus
        /// WarrantyReminderDays days. With a 24 month period and 30 reminder days, the reminder
        /// opens 30 days before the 24-month anniversary of commissioning. Null when no
        /// commissioning date is set.
        /// </summary>
        public Nullable<DateTime> ReminderStartDateTime
        {
            get
            {
                if (ComissioningDate != null)
                {
                    return ComissioningDate.Value.AddMonths(WarrantyPeriod).AddDays(-WarrantyReminderDays);
                }
                return null;
            }
        }

        /// <summary>
        /// Opens LeakTestReminderDays days before NextLeakTest. Reading it runs the full
        /// NextLeakTest calculation, which also updates LeakTestCalulatedBy as a side effect.
        /// </summary>
        public Nullable<DateTime> LeakTestReminderStartDate
        {
            get
            {
                if (NextLeakTest != null)
                {
                    return NextLeakTest.Value.AddDays(-LeakTestReminderDays);
                }

                return null;
            }
        }
        #endregion

        /// <summary>
        /// These two overrides hand the static metadata values to the base class, so base code uses
        /// the same table and friendly name as the statics.
        /// </summary>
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

        /// <summary>
        /// Leak-related subset of RefrigerentTransactions with its own cache. While
        /// LeakTests_CACHED stays true, clearing RefrigerentAllocations_CACHED alone does not
        /// rebuild this subset.
        /// </summary>
        List<TRefrigerentAllocation> _leakTestAllocs;
        [GarroraCacheFlag()]
        public bool LeakTests_CACHED = false;
        /// <summary>
        /// Keeps every transaction grouped as a leak test, plus any other transaction whose
        /// correction reason is Atmosphere, in the order RefrigerentTransactions gives them.
        /// </summary>
        List<TRefrigerentAllocation> LeakTests
        {
            get
            {
                if (!LeakTests_CACHED)
                {
                    _leakTestAllocs = new List<TRefrigerentAllocation>();

                    foreach (TRefrigerentAllocation alloc in RefrigerentTransactions)
                    {
                        if (alloc.TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.LeakTest)
                        {
                            _leakTestAllocs.Add(alloc);
                        }
                        else
                        {
                            // Tonnes of refrigerant required to reach "atmospheric equivelent" of leaked tonne
                            if (alloc.CorrectionReason == TRefrigerentAllocation.eCorrectionReason.Atmosphere)
                            {
                                _leakTestAllocs.Add(alloc);
                            }
                        }
                    }

                    LeakTests_CACHED = true;
                }
                return _leakTestAllocs;
            }
        }

        #region LEAK TEST ITEMS

        /// <summary>
        /// Sums LeakAmount over LeakTestItems, starting from zero, so with no items the result is 0
        /// rather than null. Items with 1.5 and 2 give 3.5. Reading it builds LeakTestItems and
        /// LeakTests if they are not cached.
        /// </summary>
        public Nullable<decimal> TotalLeakageRecorded
        {
            get
            {
                Nullable<decimal> rtnVal;
                decimal zeroVal;

                zeroVal = new decimal(0);

                rtnVal = zeroVal;

                foreach (Garrora.FGas.LeakTestViewItem item in LeakTestItems)
                {
                    decimal y;
                    y = item.LeakAmount;

                    Nullable<decimal> resultX;
    
                    if (rtnVal == null)
                    {
                        Nullable<decimal> local;
                        local = null;

                        resultX = local;
                    }
                    else
                    {
                        decimal value = rtnVal.GetValueOrDefault();
                        resultX = new Nullable<decimal>(value + y);
                    }
                    rtnVal = resultX;
                }

                return rtnVal;
            }
        }

        List<Garrora.FGas.LeakTestViewItem> _leakTesTItems;
        [GarroraCacheFlag()]
        public bool LeakTestItems_CACHED = false;
        /// <summary>
        /// Builds one view item for each leak test allocation that is an Addition or carries the
        /// Atmosphere correction reason. The Removal allocation with the same TransactionGUID, if
        /// there is one, is attached to it, so both sides of a transaction appear as one row. A
        /// Removal without the Atmosphere reason gets no item of its own.
        /// </summary>
        public List<Garrora.FGas.LeakTestViewItem> LeakTestItems
        {
            get
            {
                if (!LeakTestItems_CACHED)
                {
                    _leakTesTItems = new List<Garrora.FGas.LeakTestViewItem>();
                    foreach (TRefrigerentAllocation alloc in LeakTests.FindAll(o => o.TransactionType == TRefrigerentAllocation.eTransactionType.Addition || o.CorrectionReason == TRefrigerentAllocation.eCorrectionReason.Atmosphere))
                    {
                        Garrora.FGas.LeakTestViewItem item = new Garrora.FGas.LeakTestViewItem();
                        // Find returns only the first matching removal, so any later removal in
                        // the same transaction is not attached to the item.
                        TRefrigerentAllocation removalAllocation = LeakTests.Find(o => o.TransactionGUID == alloc.TransactionGUID && o.TransactionType == TRefrigerentAllocation.eTransactionType.Removal);
                        item.AddAllocation(alloc);
                        if (removalAllocation != null)
                        {
                            item.AddAllocation(removalAllocation);
                        }

                        _leakTesTItems.Add(item);
                    }

                    LeakTestItems_CACHED = true;
                }
                return _leakTesTItems;
            }
        }
        #endregion


        #region MEMBER VARIABLES
        #region COMPANY INSTALLER

        private int _InstallerID;
        /// <summary>
        /// Besides storing the installer, this seeds CommissioningCompanyID while that is still 0
        /// or negative. On a new system, setting InstallerID to 12 also sets CommissioningCompanyID
        /// to 12; a later change to 15 leaves it at 12. The copy goes through the
        /// CommissioningCompanyID setter, so it gets its own checks and notification.
        /// </summary>
        public int InstallerID
        {
            get
            {
                return _InstallerID;
            }
            set
            {
                // Every setter in this class follows this pattern: the field is written and
                // afterPropertyChanged is called only when propertyChangeChecks returns true.
                // Inside a setter, GetCurrentMethod().Name is the accessor name, such as
                // set_InstallerID.
                if (propertyChangeChecks(this, _InstallerID, value, "InstallerID"))
                {
                    _InstallerID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    if(CommissioningCompanyID <= 0)
                    {
                        CommissioningCompanyID = value;
                    }
                }
            }
        }
        #endregion

        #region COMPANY COMISSIONED

        private int _CommissioningCompanyID;
        public int CommissioningCompanyID
        {
            get
            {
                return _CommissioningCompanyID;
            }
            set
            {
                if (propertyChangeChecks(this, _CommissioningCompanyID, value, "CommissioningCompanyID"))
                {
                    _CommissioningCompanyID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region INSTALLATION DATE

        private Nullable<DateTime> _InstallationDate;
        public Nullable<DateTime> InstallationDate
        {
            get
            {
                return _InstallationDate;
            }
            set
            {
                if (propertyChangeChecks(this, _InstallationDate, value, "InstallationDate"))
                {
                    _InstallationDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region COMMISIONING DATE

        private Nullable<DateTime> _ComissioningDate;
        /// <summary>
        /// Base date for NextWarranty and ReminderStartDateTime. NextLeakTest also falls back to it
        /// when there is no leak test. A change flags reminders for recalculation on the next save.
        /// </summary>
        public Nullable<DateTime> ComissioningDate
        {
            get
            {
                return _ComissioningDate;
            }
            set
            {
                if (propertyChangeChecks(this, _ComissioningDate, value, "ComissioningDate"))
                {
                    _ComissioningDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    // Consumed at the end of UpdateSpecific, which rebuilds the reminders and
                    // clears the flag.
                    TriggerReminderCalc = true;
                }
            }
        }
        #endregion

        #region WARRANTY PERIOD

        private int _WarrantyPeriod;
        /// <summary>
        /// A number of months, since NextWarranty and ReminderStartDateTime pass it to AddMonths on
        /// the commissioning date.
        /// </summary>
        public int WarrantyPeriod
        {
            get
            {
                return _WarrantyPeriod;
            }
            set
            {
                if (propertyChangeChecks(this, _WarrantyPeriod, value, "WarrantyPeriod"))
                {
                    _WarrantyPeriod = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }
        #endregion

        #region REFERENCE
        private string _Reference;
        public string Reference
        {
            get
            {
                return _Reference;
            }
            set
            {
                if (propertyChangeChecks(this, _Reference, value, "Reference"))
                {
                    _Reference = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region DESIGN CHARGE

        private decimal _DesignCharge;
        public decimal DesignCharge
        {
            get
            {
                return _DesignCharge;
            }
            set
            {
                if (propertyChangeChecks(this, _DesignCharge, value, "DesignCharge"))
                {
                    _DesignCharge = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region INITIAL CHARGE

        /// <summary>
        /// True when Allocations contains an allocation grouped as InitialCharge. Reading it loads
        /// Allocations if they are not cached.
        /// </summary>
        public bool HasInitalCharge
        {
            get
            {
                return Allocations.Find(o => o.TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.InitialCharge) != null;
            }
        }
        /// <summary>
        /// Entered or loaded value. It is used only when no InitialCharge allocation exists.
        /// </summary>
        private decimal _InititalCharge;

        [DataMember()]
        public decimal InitialCharge
        {
            get
            {
                XRefrigerentAllocation x = Allocations.Find(o => o.TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.InitialCharge);
                if (x == null)
                {
                    return _InititalCharge;
                }
                else
                {
                    return x.AmountPositive;
                }

            }
            set
            {
                if (propertyChangeChecks(this, _InititalCharge, value, "InitialCharge"))
                {
                    _InititalCharge = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region AUTOMATIC LEAK DETECTION

        private bool _AutomaticLeakDetection;
        public bool AutomaticLeakDetection
        {
            get
            {
                return _AutomaticLeakDetection;
            }
            set
            {
                if (propertyChangeChecks(this, _AutomaticLeakDetection, value, "AutomaticLeakDetection"))
                {
                    _AutomaticLeakDetection = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region LEAK TEST INTERVAL

        private int _LeakTestInterval;
        /// <summary>
        /// Months added to the last leak test date or the commissioning date by NextLeakTest. A
        /// change flags reminders for recalculation. It is saved under the column spelled
        /// LeakTesTInterval, which LoadDataSpecific reads with the same spelling.
        /// </summary>
        public int LeakTestInterval
        {
            get
            {
                return _LeakTestInterval;
            }
            set
            {
                if (propertyChangeChecks(this, _LeakTestInterval, value, "LeakTestInterval"))
                {
                    _LeakTestInterval = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }
        #endregion

        #region EXACT PLANT LOCATION

        private string _PlantLocation;
        [DataMember()]
        public string PlantLocation
        {
            get
            {
                return _PlantLocation;
            }
            set
            {
                if (propertyChangeChecks(this, _PlantLocation, value, "PlantLocation"))
                {
                    _PlantLocation = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region COOLING CAPACITY

        private decimal _CoolingCapacity;
        public decimal CoolingCapacity
        {
            get
            {
                return _CoolingCapacity;
            }
            set
            {
                if (propertyChangeChecks(this, _CoolingCapacity, value, "CoolingCapacity"))
                {
                    _CoolingCapacity = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region HEATING CAPACITY

        private decimal _HeatingCapacity;
        public decimal HeatingCapacity
        {
            get
            {
                return _HeatingCapacity;
            }
            set
            {
                if (propertyChangeChecks(this, _HeatingCapacity, value, "HeatingCapacity"))
                {
                    _HeatingCapacity = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region SYSTEM NOTES

        private string _SystemNotes;
        public string SystemNotes
        {
            get
            {
                return _SystemNotes;
            }
            set
            {
                if (propertyChangeChecks(this, _SystemNotes, value, "SystemNotes"))
                {
                    _SystemNotes = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region ENABLE SYSTEM REMINDERS

        private bool _EnableWarrantyReminder;
        /// <summary>
        /// Saved with the row. Toggling it flags both reminder kinds for recalculation on the next
        /// save.
        /// </summary>
        public bool EnableWarrantyReminder
        {
            get
            {
                return _EnableWarrantyReminder;
            }
            set
            {
                if (propertyChangeChecks(this, _EnableWarrantyReminder, value, "EnableWarrantyReminder"))
                {
                    _EnableWarrantyReminder = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }
        #endregion

        #region WARRANTY WARNING MESSAGE DAYS

        private int _WarrantyReminderDays;
        /// <summary>
        /// Days before the warranty end at which ReminderStartDateTime begins; for example, 30
        /// moves the start back by 30 days.
        /// </summary>
        public int WarrantyReminderDays
        {
            get
            {
                return _WarrantyReminderDays;
            }
            set
            {
                if (propertyChangeChecks(this, _WarrantyReminderDays, value, "WarrantyReminderDays"))
                {
                    _WarrantyReminderDays = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }
        #endregion

        #region WARRANTY REMINDER INTEREST

        private int _NextWarrantyUserObjectInterestLinkContainerID;
        /// <summary>
        /// ID of the saved warranty reminder container. A value of 0 or less makes
        /// NextWarrentyUserObjectInterestLinkContainer create a new, unsaved container.
        /// UpdateSpecific fills in this ID right after adding such a container.
        /// </summary>
        public int NextWarrantyUserObjectInterestLinkContainerID
        {
            get
            {
                return _NextWarrantyUserObjectInterestLinkContainerID;
            }
            set
            {
                if (propertyChangeChecks(this, _NextWarrantyUserObjectInterestLinkContainerID, value, "NextWarrantyUserObjectInterestLinkContainerID"))
                {
                    _NextWarrantyUserObjectInterestLinkContainerID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region LEAK TEST REMINDER INTEREST

        private int _NextLeakTestUserObjectInterestLinkContainerID;
        /// <summary>
        /// Same role for the leak test reminder container. It is saved to the column
        /// LeakTestUserObjectInterestLinkContainerID, which differs from the property name.
        /// </summary>
        public int NextLeakTestUserObjectInterestLinkContainerID
        {
            get
            {
                return _NextLeakTestUserObjectInterestLinkContainerID;
            }
            set
            {
                if (propertyChangeChecks(this, _NextLeakTestUserObjectInterestLinkContainerID, value, "NextLeakTestUserObjectInterestLinkContainerID"))
                {
                    _NextLeakTestUserObjectInterestLinkContainerID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region ENABLE LEAK TEST REMINDER

        private bool _EnableLeakTestReminders;
        /// <summary>
        /// Saved as EnableLeakTestReminder. A change flags reminders for recalculation on the next
        /// save.
        /// </summary>
        public bool EnableLeakTestReminder
        {
            get
            {
                return _EnableLeakTestReminders;
            }
            set
            {
                if (propertyChangeChecks(this, _EnableLeakTestReminders, value, "EnableLeakTestReminder"))
                {
                    _EnableLeakTestReminders = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }
        #endregion

        #region LEAK TEST REMINDER DAYS

        private int _LeakTestReminderDays;
        /// <summary>
        /// Days before NextLeakTest at which LeakTestReminderStartDate begins.
        /// </summary>
        public int LeakTestReminderDays
        {
            get
            {
                return _LeakTestReminderDays;
            }
            set
            {
                if (propertyChangeChecks(this, _LeakTestReminderDays, value, "LeakTestReminderDays"))
                {
                    _LeakTestReminderDays = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }
        #endregion

        #region COMPANY NAME READ ONLY

        /// <summary>
        /// Empty string when no company is loaded, which includes every case where CompanyID is 0
        /// or less.
        /// </summary>
        public string CompanyName
        {
            get
            {
                if (Company!=null)
                    return Company.DisplayName;
                else return "";
            }
        }
        #endregion

        #region CHECK PRIVILGES

        /// <summary>
        /// Check the correct privilges for this object are present and as expected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="propertyName"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        /// <remarks>Throws an exception with the Parent.HandlePrivilgeError(ex)
        /// which should be handled by parent.</remarks>
        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            // The NoRights exception is thrown and caught inside this method so that the exception
            // object can be handed to HandlePrivilgeError; the caller then gets false. With the
            // FGasCanEditSystems privilege, the change is allowed and true is returned.
            try
            {
                if (this.HasPrivs(Garrora.TConst.ePriv.FGasCanEditSystems) == false)
                {
                    throw new Core.Exceptions.NoRights("Cannot edit refrigerant systems, you do not have the correct privileges");
                }
                return true;
            }
            catch (Core.Exceptions.NoRights ex)
            {
                HandlePrivilgeError(ex);
                return false;
            }
        }

        #endregion

        #region NEXT WARRENTY DATE ( COMPUTED )

        private Nullable<DateTime> _NextWarranty;
        /// <summary>
        /// Commissioning date plus WarrantyPeriod months, kept in _NextWarranty. Without a
        /// commissioning date, the last kept value is returned, which is null until one has been
        /// computed.
        /// </summary>
        public Nullable<DateTime> NextWarranty
        {
            get
            {
                if (ComissioningDate != null)
                {
                    _NextWarranty = ComissioningDate.Value.AddMonths(WarrantyPeriod);
                }
                return _NextWarranty;
            }
        }
        #endregion

        /// <summary>
        /// Set only as a side effect of reading NextLeakTest, to tell which source the date came
        /// from. It stays null until NextLeakTest has been read while RefrigerentTransactions is
        /// available.
        /// </summary>
        public string LeakTestCalulatedBy { get; private set; }
        #region NEXT LEAK TEST DATE ( COMPUTED )

        private Nullable<DateTime> _NextLeakTest;
        /// <summary>
        /// Takes the leak test transaction with the latest AllocationDate and adds LeakTestInterval
        /// months; a last test plus a 6 month interval gives a date six months after that test.
        /// With no leak test it uses the commissioning date plus the interval. With neither, or
        /// with a null transaction list, it returns the value held in _NextLeakTest, which comes
        /// from the LeakTestReminderDate column or an earlier calculation.
        /// </summary>
        public Nullable<DateTime> NextLeakTest
        {
            get
            {


                if (this.RefrigerentTransactions != null)
                {
                    TRefrigerentAllocation item = null;
                    List<TRefrigerentAllocation> list = new List<TRefrigerentAllocation>(RefrigerentTransactions);
                    DateTime LastDate = DateTime.MinValue;
                    foreach (TRefrigerentAllocation x in list)
                    {
                        if (x.TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.LeakTest)
                        {
                            // The strict greater-than keeps the first of several tests on the same
                            // date, and a test dated DateTime.MinValue is never chosen.
                            if (x.AllocationDate > LastDate)
                            {
                                item = x;
                                LastDate = item.AllocationDate;
                            }
                        }
                    }

                    if (item != null)
                    {
                        _NextLeakTest = item.AllocationDate.AddMonths(LeakTestInterval);
                        LeakTestCalulatedBy = "Calculated from Last Leak Test";
                    }
                    else
                    {
                        if (ComissioningDate != null)
                        {
                            _NextLeakTest = ComissioningDate.Value.AddMonths(LeakTestInterval);
                            LeakTestCalulatedBy = "Calculated from Commission Date";
                        }
                        else
                        {
                            LeakTestCalulatedBy = "No commisioning date or last leak test found";
                        }
                    }

                }
                return _NextLeakTest;
            }
        }
        #endregion

        /// <summary>
        /// GetList(TBase) sets ParentObject to the linked object, so systems loaded that way report
        /// that object as their root. A null parent, or a parent that is this object, defers to the
        /// base.
        /// </summary>
        public override TBase Root
        {
            get
            {
                if ((ParentObject != null) && (ParentObject != this))
                {
                    return ParentObject;
                }
                else
                {
                    return base.Root;
                }
            }
        }
        #endregion

        #region CODE_EDITABLE
        #region COMPANY

        private int _CompanyID;
        /// <summary>
        /// Changing the company clears Company_CACHED, so the next Company read loads the new
        /// record.
        /// </summary>
        public int CompanyID
        {
            get
            {
                return _CompanyID;
            }
            set
            {
                if (propertyChangeChecks(this, _CompanyID, value, "CompanyID"))
                {
                    _CompanyID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    Company_CACHED = false;
                }
            }
        }

        private TCompany _Company;
        [GarroraCacheFlag()]
        public bool Company_CACHED = false;
        /// <summary>
        /// Reads the company with eReadOptions.Archived and caches only when CompanyID is positive.
        /// With 0 or less nothing is loaded and the flag stays false, so whatever _Company holds is
        /// returned (null on a new object) and the check repeats on every read.
        /// </summary>
        public TCompany Company
        {
            get
            {
                if (Company_CACHED == false)
                {
                    if (_CompanyID > 0)
                    {
                        _Company = new TCompany(_CompanyID, eReadOptions.Archived);
                        Company_CACHED = true;
                    }
                }
                return _Company;
            }
        }
        #endregion

        #region LOCATION GROUPING
        private int _LocationGrouping;
        /// <summary>
        /// Holds an address grouping, not an address row ID. It is saved to the LocationAddressID
        /// column, and changing it clears LocationAddress_CACHED.
        /// </summary>
        public int LocationGrouping
        {
            get
            {
                return _LocationGrouping;
            }
            set
            {
                if (propertyChangeChecks(this, _LocationGrouping, value, "LocationGrouping"))
                {
                    _LocationGrouping = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    LocationAddress_CACHED = false;
                }
            }
        }

        private TAddress _LocationAddress;
        [GarroraCacheFlag()]
        public bool LocationAddress_CACHED = false;
        /// <summary>
        /// Resolves the grouping to its current address version, reads it with
        /// eReadOptions.Any_USE_WITH_CARE and makes this system its parent. A
        /// RecordNotFoundException is swallowed, leaving _LocationAddress as it was (null on first
        /// load). The flag is set either way, so the lookup is not retried until LocationGrouping
        /// changes.
        /// </summary>
        public TAddress LocationAddress
        {
            get
            {
                if (!LocationAddress_CACHED)
                {
                    try
                    {
                        int x = GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, _LocationGrouping);
                        _LocationAddress = new TAddress(x, eReadOptions.Any_USE_WITH_CARE);
                        _LocationAddress.ParentObject = this;

                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                    }
                    LocationAddress_CACHED = true;
                }
                return _LocationAddress;
            }
        }
        #endregion

        #region DESCRIPTION
        private string _Description = string.Empty;
        [DataMember()]
        [DatabaseFieldName("Description")]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region REFRIGERENT TYPE
        /// <summary>
        /// Starts at -1, so RefrigerentType is null and GWP is 0 until a positive type ID is set or
        /// loaded.
        /// </summary>
        private int _RefrigerentTypeID = -1;
        [DataMember()]
        public int RefrigerentTypeID
        {
            get
            {
                return _RefrigerentTypeID;
            }
            set
            {
                if (propertyChangeChecks(this, _RefrigerentTypeID, value, "RefrigerentTypeID"))
                {
                    _RefrigerentTypeID = value;
                    // The cached refrigerant type is cleared first, so CO2 tonnes are worked out
                    // with the GWP of the type just selected.
                    RefrigerentType_CACHED = false;
                    CalculateCarbonTonnes();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Converts the summed charge into CO2 equivalent tonnes as charge / 1000 * GWP, with a
        /// null charge taken as 0. A charge of 2500 with a GWP of 2000 gives 2500 / 1000 * 2000 =
        /// 5000. It writes _Co2Tonnes directly, bypassing the CarbonDioxideTonnes setter, and it
        /// loads Allocations and RefrigerentType if they are not cached.
        /// </summary>
        void CalculateCarbonTonnes()
        {
            _Co2Tonnes = ((ActualSystemChargeCalculated != null) ? ActualSystemChargeCalculated.Value : 0) / 1000 * GWP;
        }

        private TRefrigerentType _RefrigerentType;
        [GarroraCacheFlag()]
        public bool RefrigerentType_CACHED = false;
        /// <summary>
        /// Reloaded with eReadOptions.Archived each time the flag has been cleared; an ID of 0 or
        /// less gives null. The flag is set in both cases, so a missing type is not looked up again
        /// until RefrigerentTypeID changes.
        /// </summary>
        public TRefrigerentType RefrigerentType
        {
            get
            {
                if (!RefrigerentType_CACHED)
                {
                    _RefrigerentType = null;
                    if (_RefrigerentTypeID > 0)
                    {
                        _RefrigerentType = new TRefrigerentType(_RefrigerentTypeID, eReadOptions.Archived);
                    }
                    RefrigerentType_CACHED = true;
                }

                return _RefrigerentType;

            }
        }
        #endregion

        #region GWP
        private decimal _GWP;
        /// <summary>
        /// The getter always takes the GWP from the linked refrigerant type, or 0 when there is
        /// none. The _GWP field, set here and in LoadDataSpecific, is not consulted by the getter.
        /// UpdateSpecific saves the getter's result into the GWP column.
        /// </summary>
        public decimal GWP
        {
            get
            {
                decimal rtnval = 0;
                if (RefrigerentType != null)
                {
                    rtnval = RefrigerentType.GWP;
                }
                return rtnval;
            }
            set
            {
                if (propertyChangeChecks(this, _GWP, value, "GWP"))
                {
                    _GWP = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region CARBON DIOXIDE TONNES
        private decimal _Co2Tonnes;
        /// <summary>
        /// Recalculated by CalculateCarbonTonnes on load and whenever the refrigerant type changes,
        /// so a value set here stands only until the next such recalculation.
        /// RecommenedLeakTestInterval reads the same field.
        /// </summary>
        public decimal CarbonDioxideTonnes
        {
            get
            {
                return _Co2Tonnes;
            }
            set
            {
                if (propertyChangeChecks(this, _Co2Tonnes, value, "CarbonDioxideTonnes"))
                {
                    _Co2Tonnes = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region Refrigerant Allocations   // too agressive in caching values. changed to beaseobject version
        #region OLD VERSION

        private BindingList<TRefrigerentAllocation> _RefrigerentAllocations;
        [GarroraCacheFlag()]
        public bool RefrigerentAllocations_CACHED = false;
        /// <summary>
        /// Allocation records for this table and ID from TRefrigerentAllocation.GetList, wrapped in
        /// a BindingList. LeakTests and NextLeakTest read this list, while charge, CO2 and initial
        /// charge read Allocations; the two lists are cached under separate flags.
        /// </summary>
        public BindingList<TRefrigerentAllocation> RefrigerentTransactions
        {
            get
            {
                if (!RefrigerentAllocations_CACHED)
                {
                    _RefrigerentAllocations = new BindingList<TRefrigerentAllocation>(
                        TRefrigerentAllocation.GetList(DatabaseTableName, ID)
                        );
                    RefrigerentAllocations_CACHED = true;
                }
                return _RefrigerentAllocations;
            }
        }
        #endregion
        #region NEW VERSION
        [GarroraCacheFlag()]
        public bool Allocations_CACHED = false;
        private List<XRefrigerentAllocation> _Allocations;
        /// <summary>
        /// Searches for allocations whose origin table and origin ID match this system and fetches
        /// only the listed fields into XRefrigerentAllocation rows. An allocation that names this
        /// system only as its destination does not meet these criteria. ClearTransactionCacheFlag
        /// resets this cache.
        /// </summary>
        public List<XRefrigerentAllocation> Allocations
        {
            get
            {
                if (Allocations_CACHED == false)
                {
                    XRefrigerentAllocation xobj = new XRefrigerentAllocation();
                    TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                    // The table criterion compares against _databaseTableName, the instance field
                    // set by the ID constructor, not the static DatabaseTableName.
                    group.Items.Add(new TSearchCriteriaItem("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN", eSearchOperator.EQUALS, _databaseTableName));
                    group.Items.Add(new TSearchCriteriaItem("OriginID|(int)|RefrigerantAllocation|OriginID", eSearchOperator.EQUALS, ID));
                    _Allocations = xobj.GetList<XRefrigerentAllocation>(new List<string>() { "RefrigerentTypeDescription", "JobNo", "JobNoWithPrefix", "Commited", "AllocationNotes", "EngineerName", "OriginDescription", "DestinationDescription", "Amount", "TransactionType", "AllocationDate", "TransactionGUID", "DestinationTable", "DestinationID", "OriginID", "OriginTable", "TransactionGroupingType", "LocationDescription" }, group);
                    Allocations_CACHED = true;
                }
                return _Allocations;
            }
        }
        #endregion
        #endregion


        #region RECOMMENDED LEAK TEST INTERVAL
        /// <summary>
        /// Starts from CO2 tonnes: above 500 gives 3 months, 50 to 500 gives 6, 5 to under 50 gives
        /// 12, and below 5 gives 0 (no test). For a type described as HFC 404A or HFC 143a, the
        /// charge overrides this: 404A at 127, 13 and 1.3 or more gives 3, 6 and 12; 143a uses 350,
        /// 35 and 3.5. Below the lowest band, the CO2 result stands. For example, 60 tonnes gives
        /// 6, but 404A with a charge of 130 gives 3.
        /// </summary>
        public int RecommenedLeakTestInterval
        {
            get
            {
                int rtnVal = 0;

                if (_Co2Tonnes > 500)
                {
                    rtnVal = 3;
                }
                else if (_Co2Tonnes >= 50)
                {
                    rtnVal = 6;
                }
                else if (_Co2Tonnes >= 5)
                {
                    rtnVal = 12;
                }
                else
                {
                    rtnVal = 0;
                }

                if (_RefrigerentTypeID > 0)
                {
                    if (RefrigerentType != null)
                    {
                        // Exact, case-sensitive comparison with the Description text of the
                        // refrigerant type; any other spelling falls through to the CO2-based
                        // interval.
                        if (RefrigerentType.Description == "HFC 404A")
                        {
                            if (ActualSystemChargeCalculated >= 127)
                            {
                                rtnVal = 3;
                            }

                            else
                          if (ActualSystemChargeCalculated >= 13)
                            {
                                rtnVal = 6;
                            }
                            else
                        if (ActualSystemChargeCalculated >= (decimal)1.3)
                            {
                                rtnVal = 12;
                            }

                        }
                        else
                        if (RefrigerentType.Description == "HFC 143a")
                        {
                            if (ActualSystemChargeCalculated >= 350)
                            {
                                rtnVal = 3;
                            }

                            else

                          if (ActualSystemChargeCalculated >= 35)
                            {
                                rtnVal = 6;
                            }
                            else
                          if (ActualSystemChargeCalculated >= (decimal)3.5)
                            {
                                rtnVal = 12;
                            }
                        }

                    }
                }
                return rtnVal;
            }
        }
        #endregion

        #region RECOMMENDED LEAK TEST
        /// <summary>
        /// Turns the interval into display text: 0 gives the no-test message, and 6 gives
        /// "Recommended Leak test interval 6 months". The interval is worked out twice on each
        /// read.
        /// </summary>
        public string RecommendedLeakTest
        {
            get
            {
                if (RecommenedLeakTestInterval == 0)
                {
                    return "No leak test required";
                }
                else
                {
                    return string.Format("Recommended Leak test interval {0} months", RecommenedLeakTestInterval);
                }
            }
        }
        #endregion

        public override void Cancel()
        {
            base.Cancel();
        }

        /// <summary>
        /// Filtered afresh from Allocations on each read into a new list, so adding to or removing
        /// from the result does not change Allocations. Removals below follows the same rule.
        /// </summary>
        public List<XRefrigerentAllocation> Additions
        {
            get
            {
                return this.Allocations.FindAll(o => o.TransactionType == TRefrigerentAllocation.eTransactionType.Addition);
            }
        }

        public List<XRefrigerentAllocation> Removals
        {
            get
            {
                return this.Allocations.FindAll(o => o.TransactionType == TRefrigerentAllocation.eTransactionType.Removal);
            }
        }

        #region ACTUAL SYSTEM CHARGE
        [CalculatedProperty()]
        public Nullable<decimal> ActualSystemChargeCalculated
        {
            get
            {
                Nullable<decimal> a = new Nullable<decimal>(decimal.Zero);
                foreach (XRefrigerentAllocation item in Allocations)
                {
                    Nullable<decimal> y = a;
                    decimal val = item.Amount;
                    Nullable<decimal> x;
                    if (y == null)
                    {
                        Nullable<decimal> nl = null;
                        x = nl;
                    }
                    else
                    {
                        x = new Nullable<decimal>(y.GetValueOrDefault() + val);
                    }
                    a = x;
                }
                return a;

            }
        }
        #endregion


        #region JOBS
        [GarroraCacheFlag()]
        public bool jobs_CACHED = false;

        private List<XLinker> _Jobs;
        /// <summary>
        /// Linker records for this table and ID with the RefrigerationToObjectLinker reason, the
        /// same reason CreateJob writes, loaded once with the default XLinker property names.
        /// </summary>
        public List<XLinker> Jobs
        {
            get
            {
                if (jobs_CACHED == false)
                {
                    XLinker xobj = new XLinker();
                    _Jobs = xobj.GetXList_Table2_Source(DatabaseTableName, this.ID, TLinker.eLinkReason.RefrigerationToObjectLinker, XBase.DefaultPropertyNames(typeof(XLinker)));
                    jobs_CACHED = true;
                }
                return _Jobs;
            }
        }
        #endregion

        #region EQUIPMENT
        [GarroraCacheFlag()]
        public bool Equipment_CACHED = false;

        private List<TEquipment> _Equipment;
        /// <summary>
        /// Loaded once by TEquipment.GetListForSytstem for this ID. UpdateSpecific saves only items
        /// in this cached list, and CreateJob links every item in it.
        /// </summary>
        public List<TEquipment> Equipment
        {
            get
            {
                if (Equipment_CACHED == false)
                {
                    _Equipment = new List<TEquipment>(TEquipment.GetListForSytstem(this.ID));
                    Equipment_CACHED = true;
                }
                return _Equipment;
            }
        }

        #endregion

        #region Warranty Reminder User Interest Link Container
        /// <summary>
        /// Set by the reminder-related setters and by UpdateSpecific itself while it handles the
        /// reminder containers. Being public, it can also be set elsewhere to force a recalculation
        /// on the next save.
        /// </summary>
        public bool TriggerReminderCalc = false; //used to determine if reminders need to be recreated

        private TUserObjectInterestLinkContainer _NextWarrentyUserObjectInterestLinkContainer;
        [GarroraCacheFlag()]
        public bool NextWarrentyUserObjectInterestLinkContainer_CACHED = false;
        /// <summary>
        /// Loads the container by ID with eReadOptions.AnyButDraft, or creates an unsaved one when
        /// the ID is 0 or less, and makes this system its parent. After the first read the getter
        /// never returns null, and UpdateSpecific saves the container once it has changed.
        /// </summary>
        public TUserObjectInterestLinkContainer NextWarrentyUserObjectInterestLinkContainer
        {
            get
            {
                if (!NextWarrentyUserObjectInterestLinkContainer_CACHED)
                {
                    _NextWarrentyUserObjectInterestLinkContainer = null;

                    if (NextWarrantyUserObjectInterestLinkContainerID > 0)
                    {

                        _NextWarrentyUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(NextWarrantyUserObjectInterestLinkContainerID, eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        _NextWarrentyUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    _NextWarrentyUserObjectInterestLinkContainer.ParentObject = this;
                    NextWarrentyUserObjectInterestLinkContainer_CACHED = true;
                }

                return _NextWarrentyUserObjectInterestLinkContainer;
            }
            set
            {
                // this setter is required for xml serialisation
                _NextWarrentyUserObjectInterestLinkContainer = value;
                _NextWarrentyUserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        #endregion

        #region Leak Test  Reminder User Interest Link Container
        private TUserObjectInterestLinkContainer _NextLeakTestUserObjectInterestLinkContainer;
        [GarroraCacheFlag()]
        public bool NextLeakTestUserObjectInterestLinkContainer_CACHED = false;
        /// <summary>
        /// Loaded or created like the warranty container, keyed by
        /// NextLeakTestUserObjectInterestLinkContainerID. UpdateSpecific tags it with the
        /// FGas_LEAKTEST context when it saves it.
        /// </summary>
        public TUserObjectInterestLinkContainer NextLeakTestUserObjectInterestLinkContainer
        {
            get
            {
                if (!NextLeakTestUserObjectInterestLinkContainer_CACHED)
                {
                    _NextLeakTestUserObjectInterestLinkContainer = null;

                    if (NextLeakTestUserObjectInterestLinkContainerID > 0)
                    {
                        _NextLeakTestUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(NextLeakTestUserObjectInterestLinkContainerID, eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        _NextLeakTestUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    _NextLeakTestUserObjectInterestLinkContainer.ParentObject = this;
                    NextLeakTestUserObjectInterestLinkContainer_CACHED = true;
                }

                return _NextLeakTestUserObjectInterestLinkContainer;
            }
            set
            {
                // this setter is required for xml serialisation
                _NextLeakTestUserObjectInterestLinkContainer = value;
                _NextLeakTestUserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        #endregion

        #region Documents

        private List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag()]
        public bool Documents_CACHED = false;
        /// <summary>
        /// Hides documents marked as deleted in memory. They stay in DocumentsIncludingDeleted so
        /// that UpdateSpecific can delete them from the database on save.
        /// </summary>
        public List<TDocument> Documents
        {
            get
            {
                return DocumentsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
            }
        }
        /// <summary>
        /// The setter replaces the list without touching Documents_CACHED. Unless that flag is
        /// already true, the next read loads from the database over the assigned list.
        /// </summary>
        public List<TDocument> DocumentsIncludingDeleted
        {
            set
            {
                _DocumentsIncludingDeleted = value;
            }
            get
            {
                Garrora.Utils.DebugGetter(Documents_CACHED, _ID, "TRefrigerationSystem.DocumentsIncludingDeleted");
                if (Documents_CACHED)
                {
                    return _DocumentsIncludingDeleted;
                }
                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
        }

        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        [GarroraCacheFlag()]
        public bool Documents_No_Data_CACHED = false;
        /// <summary>
        /// Separate list, loaded by the four-argument TDocument.GetList call and cached under
        /// Documents_No_Data_CACHED. It also hides archived or deleted documents. UpdateSpecific
        /// saves this list and DocumentsIncludingDeleted independently of each other.
        /// </summary>
        public List<TDocument> DocumentsNoData
        {
            get
            {
                return DocumentsNoDataIncludingDeleted.FindAll(o => o.InMemoryDeleted == false && o.ArchivedOrDeleted == false);
            }
        }
        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            set
            {
                _DocumentsNoDataIncludingDeleted = value;
            }
            get
            {
                if (Documents_No_Data_CACHED)
                {
                    return _DocumentsNoDataIncludingDeleted;
                }
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
        }

        /// <summary>
        /// Relative folder path built from Reference and ID. Reference R12 with ID 45 gives
        /// RefrigerentSystem\RefrigerentSystem Ref R12 (45)\ with a trailing backslash.
        /// </summary>
        public string CloudStorageFolderPath
        {
            get
            {
                return string.Format(@"RefrigerentSystem\RefrigerentSystem Ref {0} ({1})\", Reference, ID);
            }
        }
        #endregion
        #endregion


        #endregion
        #region methods

        /// <summary>
        /// Saves in a fixed order. Reminder containers go first, so a newly added container's ID is
        /// in its ID field before the row is written. The system row follows when something changed
        /// or a draft is requested. Equipment, documents and action lists are then saved with this
        /// ID, and reminders are recalculated last. Only children already loaded into their cache
        /// fields are visited.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList DataSet = new System.Collections.ArrayList();
            int VersionNumber = this.VersionNumber;

            // Only a loaded warranty container that has changed is saved. A new one is added first
            // to obtain an ID, which is copied into NextWarrantyUserObjectInterestLinkContainerID;
            // the container is then tagged with this system, its table and the warranty context.
            if ((_NextWarrentyUserObjectInterestLinkContainer != null) && (((_NextWarrentyUserObjectInterestLinkContainer.SomethingChangedDeep))))
            {
                TriggerReminderCalc = true;
                if (_NextWarrentyUserObjectInterestLinkContainer.ID <= 0)
                {
                    _NextWarrentyUserObjectInterestLinkContainer.Add();
                    NextWarrantyUserObjectInterestLinkContainerID = _NextWarrentyUserObjectInterestLinkContainer.ID;
                }
                _NextWarrentyUserObjectInterestLinkContainer.ForeignID = this.ID;
                _NextWarrentyUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
                _NextWarrentyUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.FGas_WARRANTY;
                _NextWarrentyUserObjectInterestLinkContainer.Update();
            }
            // Unlike the warranty block, this raises TriggerReminderCalc for any loaded leak test
            // container, whether or not it changed. The container itself is saved only when it has
            // changed.
            if (_NextLeakTestUserObjectInterestLinkContainer != null)
            {
                TriggerReminderCalc = true;
                if (_NextLeakTestUserObjectInterestLinkContainer.SomethingChangedDeep)
                {
                    if (_NextLeakTestUserObjectInterestLinkContainer.ID <= 0)
                    {
                        _NextLeakTestUserObjectInterestLinkContainer.Add();
                        NextLeakTestUserObjectInterestLinkContainerID = _NextLeakTestUserObjectInterestLinkContainer.ID;
                    }
                    _NextLeakTestUserObjectInterestLinkContainer.ForeignID = this.ID;
                    _NextLeakTestUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
                    _NextLeakTestUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.FGas_LEAKTEST;
                    _NextLeakTestUserObjectInterestLinkContainer.Update();
                }
            }

            // The column names here must match those read in LoadDataSpecific. LocationAddressID
            // carries the grouping, and LeakTestReminderDate stores the computed NextLeakTest,
            // which NextLeakTest falls back on after a reload when it has nothing to calculate
            // from.
            if (SomethingChanged || isDraft)
            {
                DataSet.Add(new TBase.columnInfo("Description", _Description));
                // GWP and InitialCharge go through their getters, so the saved values come from
                // the refrigerant type and from the initial-charge allocation whenever those
                // exist.
                DataSet.Add(new TBase.columnInfo("GWP", GWP));
                DataSet.Add(new TBase.columnInfo("CarbonDioxideTonnes", _Co2Tonnes));
                DataSet.Add(new TBase.columnInfo("RefrigerentTypeID", _RefrigerentTypeID));
                DataSet.Add(new TBase.columnInfo("InstallerID", _InstallerID));
                DataSet.Add(new TBase.columnInfo("CommissioningCompanyID", _CommissioningCompanyID));
                DataSet.Add(new TBase.columnInfo("InstallationDate", _InstallationDate));
                DataSet.Add(new TBase.columnInfo("CommissioningDate", _ComissioningDate));
                DataSet.Add(new TBase.columnInfo("WarrantyPeriod", _WarrantyPeriod));
                DataSet.Add(new TBase.columnInfo("Reference", _Reference));
                DataSet.Add(new TBase.columnInfo("DesignCharge", _DesignCharge));
                DataSet.Add(new TBase.columnInfo("InitialCharge", InitialCharge));
                DataSet.Add(new TBase.columnInfo("AutomaticLeakDetection", _AutomaticLeakDetection));
                DataSet.Add(new TBase.columnInfo("LeakTesTInterval", _LeakTestInterval));
                DataSet.Add(new TBase.columnInfo("PlantLocation", _PlantLocation));
                DataSet.Add(new TBase.columnInfo("CoolingCapacity", _CoolingCapacity));
                DataSet.Add(new TBase.columnInfo("HeatingCapacity", _HeatingCapacity));
                DataSet.Add(new TBase.columnInfo("SystemNotes", _SystemNotes));
                DataSet.Add(new TBase.columnInfo("CompanyID", _CompanyID));
                DataSet.Add(new TBase.columnInfo("LocationAddressID", _LocationGrouping));
                DataSet.Add(new TBase.columnInfo("EnableWarrantyReminder", _EnableWarrantyReminder));
                DataSet.Add(new TBase.columnInfo("WarrantyReminderDays", _WarrantyReminderDays));
                DataSet.Add(new TBase.columnInfo("NextWarrantyUserObjectInterestLinkContainerID", _NextWarrantyUserObjectInterestLinkContainerID));
                DataSet.Add(new TBase.columnInfo("ActionListsCompleteStored", ActionListsCompletePercent));
                DataSet.Add(new TBase.columnInfo("LeakTestUserObjectInterestLinkContainerID", _NextLeakTestUserObjectInterestLinkContainerID));
                DataSet.Add(new TBase.columnInfo("EnableLeakTestReminder", _EnableLeakTestReminders));
                DataSet.Add(new TBase.columnInfo("LeakTestReminderDays", _LeakTestReminderDays));
                DataSet.Add(new TBase.columnInfo("LeakTestReminderDate", NextLeakTest));
                // DoUpdate returns the row ID, which a new record only receives here, and updates
                // the version number through the ref argument; it is then copied back to the
                // property.
                ID = DoUpdate(DataSet, ref VersionNumber, isDraft);
                this.VersionNumber = (int)VersionNumber;
            }

            // Each loaded equipment item is pointed at this system before the change check, so the
            // link is set even on items that are not saved in this call.
            if (_Equipment != null && _Equipment.Count > 0)
            {
                foreach (TEquipment equipment in _Equipment)
                {
                    equipment.RefrigerentSystemID = this.ID;
                    if (equipment.SomethingChanged == true)
                    {
                        equipment.Update();
                    }
                }
            }

            #region Documents

            // A changed document that is not deleted is added first when it has no ID, then linked
            // to this system and updated. A document deleted in memory is removed only when it
            // already exists in the database; one that was never saved is skipped.
            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument x in _DocumentsIncludingDeleted)
                {
                    if (x.SomethingChangedDeep == true && x.InMemoryDeleted == false)
                    {
                        if (x.ID <= 0)
                        {
                            x.Add();
                        }

                        x.ForeignObject = this;
                        x.Update();
                    }

                    if (x.ID > 0 && x.InMemoryDeleted == true)
                    {
                        x.Delete();
                    }
                }
            }
            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument x in _DocumentsNoDataIncludingDeleted)
                {
                    if (x.SomethingChangedDeep == true && x.InMemoryDeleted == false)
                    {
                        if (x.ID <= 0)
                        {
                            x.Add();
                        }

                        x.ForeignObject = this;
                        x.Update();
                    }

                    if (x.ID > 0 && x.InMemoryDeleted == true)
                    {
                        x.Delete();
                    }
                }
            }
            #endregion

            // Live action lists are re-pointed to this table and ID before the change check, which
            // matters for a system saved for the first time. They then follow the same add, update
            // and delete rules as documents.
            if (_ActionLists != null)
            {
                foreach (TActionList actionlist in _ActionLists)
                {
                    if (actionlist.InMemoryDeleted == false && actionlist.ForeignTable != DatabaseTableName)
                    {
                        actionlist.ForeignTable = DatabaseTableName;
                    }
                    if (actionlist.InMemoryDeleted == false && actionlist.ForeignID != ID)
                    {
                        actionlist.ForeignID = ID;
                    }

                    if (actionlist.SomethingChangedDeep == true && actionlist.InMemoryDeleted == false)
                    {
                        if (actionlist.ID <= 0)
                        {
                            actionlist.Add();
                        }
                        actionlist.Update();
                    }

                    if (actionlist.ID > 0 && actionlist.InMemoryDeleted == true)
                    {
                        actionlist.Delete();
                    }
                }
            }

            // Runs last, after everything the reminder calculation reads has been saved. The flag
            // is cleared only when AvoidDoingAdditionalProcessingInUpdateSpecific is false;
            // otherwise it stays set for a later save.
            if (TriggerReminderCalc == true)
            {
                if (AvoidDoingAdditionalProcessingInUpdateSpecific == false)
                {
                    TriggerReminderCalc = false;
                    RecalculateReminders(ID,true,true);
                }
            }
        }

        /// <summary>
        /// Static, so reminders can be rebuilt for any system ID without loading the system. Each
        /// flag selects one of the two TReminder calculations, and both use the general popup
        /// reminder interval setting.
        /// </summary>
        public static void RecalculateReminders(int ID, bool leaktest, bool warranty)
        {
            if (leaktest)
            {
                TReminder.CalculateFGasSystemLeakTestReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
            }
            if (warranty)
            {
                TReminder.CalculateFGasSystemWarrentyReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
            }
        }

        /// <summary>
        /// Copies each column straight into its backing field without going through the setters, so
        /// no change checks, notifications or TriggerReminderCalc occur. A column missing from the
        /// reader makes the indexer throw IndexOutOfRangeException, which is reported through
        /// MissingColumnError; fields after the missing column keep their previous values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._Description = TBase.AssignValue<string>(this._Description, dr["Description"]);
                this._GWP = TBase.AssignValue<decimal>(this._GWP, dr["GWP"]);
                this._Co2Tonnes = TBase.AssignValue<decimal>(this._Co2Tonnes, dr["CarbonDioxideTonnes"]);
                this._RefrigerentTypeID = TBase.AssignValue<int>(this._RefrigerentTypeID, dr["RefrigerentTypeID"]);
                this._InstallerID = TBase.AssignValue<int>(this._InstallerID, dr["InstallerID"]);
                this._CommissioningCompanyID = TBase.AssignValue<int>(this._CommissioningCompanyID, dr["CommissioningCompanyID"]);
                this._InstallationDate = TBase.AssignValue<DateTime?>(this._InstallationDate, dr["InstallationDate"]);
                this._ComissioningDate = TBase.AssignValue<DateTime?>(this._ComissioningDate, dr["CommissioningDate"]);
                this._WarrantyPeriod = TBase.AssignValue<int>(this._WarrantyPeriod, dr["WarrantyPeriod"]);
                this._Reference = TBase.AssignValue<string>(this._Reference, dr["Reference"]);
                this._DesignCharge = TBase.AssignValue<decimal>(this._DesignCharge, dr["DesignCharge"]);
                this._InititalCharge = TBase.AssignValue<decimal>(this._InititalCharge, dr["InitialCharge"]);
                this._AutomaticLeakDetection = TBase.AssignValue<bool>(this._AutomaticLeakDetection, dr["AutomaticLeakDetection"]);
                this._LeakTestInterval = TBase.AssignValue<int>(this._LeakTestInterval, dr["LeakTesTInterval"]);
                this._PlantLocation = TBase.AssignValue<string>(this._PlantLocation, dr["PlantLocation"]);
                this._CoolingCapacity = TBase.AssignValue<decimal>(this._CoolingCapacity, dr["CoolingCapacity"]);
                this._HeatingCapacity = TBase.AssignValue<decimal>(this._HeatingCapacity, dr["HeatingCapacity"]);
                this._SystemNotes = TBase.AssignValue<string>(this._SystemNotes, dr["SystemNotes"]);
                _CompanyID = TBase.AssignValue<int>(_CompanyID, dr["CompanyID"]);
                _LocationGrouping = TBase.AssignValue<int>(_LocationGrouping, dr["LocationAddressID"]);
                _EnableWarrantyReminder = AssignValue(_EnableWarrantyReminder, dr["EnableWarrantyReminder"]);
                _WarrantyReminderDays = AssignValue(_WarrantyReminderDays, dr["WarrantyReminderDays"]);
                _NextWarrantyUserObjectInterestLinkContainerID = AssignValue(_NextWarrantyUserObjectInterestLinkContainerID, dr["NextWarrantyUserObjectInterestLinkContainerID"]);
                _ActionListsCompleteStored = TBase.AssignValue<Nullable<int>>(_ActionListsCompleteStored, dr["ActionListsCompleteStored"]);

                _NextLeakTestUserObjectInterestLinkContainerID = AssignValue(_NextLeakTestUserObjectInterestLinkContainerID, dr["LeakTestUserObjectInterestLinkContainerID"]);
                _EnableLeakTestReminders = AssignValue(_EnableLeakTestReminders, dr["EnableLeakTestReminder"]);
                _LeakTestReminderDays = AssignValue(_LeakTestReminderDays, dr["LeakTestReminderDays"]);

                // _NextLeakTest receives the stored reminder date, which NextLeakTest keeps
                // returning when it has no leak test or commissioning date to calculate from.
                _NextLeakTest = AssignValue(_NextLeakTest, dr["LeakTestReminderDate"]);

                // The loaded CarbonDioxideTonnes value is replaced by a fresh calculation, which
                // loads Allocations and the refrigerant type for every system read.
                CalculateCarbonTonnes();

            }

            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        /// <summary>
        /// Deleting this object archives it rather than removing its row.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        #region GetList statics
        /// <summary>
        /// Every row of the table, with no filter.
        /// </summary>
        public static List<TRefrigerentSystem> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Finds systems linked from the given object through linker rows with the
        /// RefrigerationToObjectLinker reason, where the object is Table1/ID1 and the system is
        /// Table2/ID2. The two Sql.Format filters built for the system and linker tables are
        /// appended to the query. Each result gets the given object as ParentObject, so Root
        /// returns it.
        /// </summary>
        public static List<TRefrigerentSystem> GetList(TBase linkerBaseobject)
        {
            string sql =
                "select {0}.* from linker " +
                "left join {0} on ({0}.ID = Linker.ID2 and Linker.Table2 = '{0}') " +
                "where Linker.Table1= '{1}' and Linker.ID1 = {2} and Reason='{3}' ";
            string systemFilter = Sql.Format("{!dad}", true, DatabaseTableName);
            string linkerFilter = Sql.Format("{!dad}", true, TLinker.DatabaseTableName);

            List<TRefrigerentSystem> words = GetList(Sql.Format(sql + systemFilter + " " + linkerFilter,
                DatabaseTableName,
                linkerBaseobject.DatabaseTable,
                linkerBaseobject.ID,
                TLinker.eLinkReason.RefrigerationToObjectLinker
                ));

            foreach (TRefrigerentSystem words2 in words)
            {
                words2.ParentObject = linkerBaseobject;
            }
            return words;
        }

        /// <summary>
        /// Reads each row of the query into a new system through LoadData. Because maxrecords is
        /// -1, the limit check never ends the loop early. A null reader returns the empty list, and
        /// GetListEnd runs in the finally block whether reading succeeds, returns early or throws.
        /// </summary>
        internal static List<TRefrigerentSystem> GetList(string sqlText)
        {
            TRefrigerentSystem x = new TRefrigerentSystem();

            List<TRefrigerentSystem> t = new List<TRefrigerentSystem>();

            TSuperBase.DbContainer dbase = new TSuperBase.DbContainer();

            int maxrecords = -1;

            try
            {
                dbase = TSuperBase.GetListStart(sqlText, null);
                if (dbase.dataReader == null)
                {
                    return t;
                }
                int j = 0;
                while (dbase.dataReader.Read())
                {
                    j++;
                    x = new TRefrigerentSystem();
                    x.LoadData(dbase.dataReader, false);
                    t.Add(x);

                    if (maxrecords >= 0 && j >= maxrecords)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbase);
            }
            return t;
        }

        #endregion

        /// <summary>
        /// Clears the Allocations cache and then asks the base to clear its caches. Call it after
        /// allocations change, so that charge, CO2 and initial charge are worked out from fresh
        /// data.
        /// </summary>
        public void ClearTransactionCacheFlag()
        {
            this.Allocations_CACHED = false;
            this.ClearCache();
        }

        // min and max are used as a validator of a slider control when we don't actually know the min or max values.
        public decimal MaxRefrigerant
        {
            get
            {
                return decimal.MaxValue;
            }
        }

        public decimal MinRefrigerant
        {
            get
            {
                return 0;
            }
        }
        #region IIsPrintable

        /// <summary>
        /// These explicit IIsPrintable members give a fixed print name, the runtime type and table
        /// of this object, and no internal object, so printing treats this system itself as the
        /// root.
        /// </summary>
        string IIsPrintable.PrintName
        {
            get
            {
                return "Refrigeration System";
            }
        }
        Type IIsPrintable.PrintType
        {
            get
            {
                return (this.GetType());
            }
        }

        string IIsPrintable.PrintDatabaseTableName
        {
            get
            {
                return DatabaseTable;
            }
        }

        object IIsPrintable.GetInternalObject
        {
            get
            {
                return null;
            }
        }

        bool IIsPrintable.UseInternalObjectAsRoot
        {
            get
            {
                return false;
            }
        }
        #endregion


        /// <summary>
        /// Adds a new job and copies the company and site from this system, applying their job
        /// notes. It titles the job with Description, links each item in Equipment through a newly
        /// added TEquipmentLink, and adds this system to the job. Finally it records a linker from
        /// the job to this system with the RefrigerationToObjectLinker reason, the link that Jobs
        /// and GetList(TBase) query.
        /// </summary>
        public TJob CreateJob()
        {
            // Add comes first so the job has an ID by the time the linker at the end is built from
            // job.ID.
            TJob job = new TJob();
            job.Add();
            job.CompanyID = CompanyID;

            job.ApplyCompanyJobNotes(false);

            job.LocationAddressID = LocationGrouping;

            job.ApplyLocationAddressJobNotes(false);

            job.Title = this.Description;
            foreach (TEquipment equip in Equipment)
            {
                TEquipmentLink link = new TEquipmentLink();
                link.EquipmentID = equip.ID;
                link.Add();
                job.EquipmentLinksIncludingdeleted.Add(link);
            }
            job.RefrigerantSystems.Add(this);

            TLinker linker = new TLinker(job.DatabaseTable, job.ID, DatabaseTableName, this.ID, TLinker.eLinkReason.RefrigerationToObjectLinker);

            return job;
        }

        #region Reminder messages
        /// <summary>
        /// Picks the subject from the container context. A null container, or any other context,
        /// gets the generic FGAS Reminder subject, and the transport type does not change the text.
        /// </summary>
        public string GetSubject(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            if (linkContainer != null)
            {
                switch (linkContainer.ContainerContext)
                {
                    case TUserObjectInterestLinkContainer.eContainerContext.FGas_LEAKTEST:
                        return "FGAS Leak Test";
                    case TUserObjectInterestLinkContainer.eContainerContext.FGas_WARRANTY:
                        return "FGAS Warranty Reminder";
                }
            }
            return "FGAS Reminder";
        }

        /// <summary>
        /// Fills in Description and the due date. The date is NextLeakTest or NextWarranty as
        /// computed at call time, formatted by string.Format, so a null date becomes empty text.
        /// </summary>
        public string GetMessage(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            if (linkContainer != null)
            {
                switch (linkContainer.ContainerContext)
                {
                    case TUserObjectInterestLinkContainer.eContainerContext.FGas_LEAKTEST:
                        return string.Format("System {0} has a reminder for a leak test. The leak test is due {1}", Description, NextLeakTest);
                    case TUserObjectInterestLinkContainer.eContainerContext.FGas_WARRANTY:
                        return string.Format("System {0} has a reminder for a warranty. The warranty expires {1}", Description, NextWarranty);
                }
            }

            return "FGAS Reminder";

        }
        #endregion

        #endregion

        #region Remote_Isolation
        /// <summary>
        /// Lets a remote customer see this system only when the given company ID equals CompanyID.
        /// </summary>
        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            return companyID == CompanyID;
        }
        /// <summary>
        /// Denies access when no site list is given or the location address cannot be loaded;
        /// otherwise allows it when the address's grouping is in the list. Reading LocationAddress
        /// may load it from the database.
        /// </summary>
        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            if (siteGroupings == null)
            {
                return false;
            }
            if (LocationAddress == null)
            {
                return false;
            }
            return siteGroupings.Contains(LocationAddress.Grouping);
        }
        #endregion
    }


}
