/*
 * Models one job line, typed as time, material or misc, and derives its sell Total, CostTotal and
 * tax from quantities, rates and markup, with many setters calling RecalcTax. Related records are
 * loaded on first read and kept until their _CACHED flag is cleared, several of them by the setter
 * of the matching ID. For stocked products, dispatched quantities live in the stock allocations:
 * BatchSummary merges them per batch location, and edits to its lines flow back through
 * DispatchedQtyChanged. UpdateSpecific saves the product allocation before writing this row,
 * LoadDataSpecific reads rows back, and the static GetList methods load one item per SQL row.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Linq;
using Garrora.Utilities;
using Garrora.SpellChecker;
using System.Runtime.Serialization;
using Garrora.Stock;
using Core;
using Core.Exceptions;
using Garrora.Interfaces;
using System.ComponentModel;

namespace Garrora.Data
{
    /// <summary>
    /// Cached related objects follow one pattern here: a private field, a flag marked
    /// GarroraCacheFlag, and a getter that loads from the database only while the flag is false.
    /// Clearing the flag makes the next read reload. Setting an ID without clearing its flag leaves
    /// the old object in place. Many of the interfaces listed are satisfied only by the public
    /// properties further down, so renaming a public member can break callers that reach it through
    /// an interface.
    /// </summary>
    [DataContract]
    public class TJobItem : TBase, IItem, IHasStockAllocation, ISortableItem, IHasProduct, IIsLinkable, ITimeItem, IAmAListType, IMaterialItem, IMiscItem,
        IHasTaxCode, IHasLinks, IHasLinkedPOItems, IHasPOItems, IHasTaxRate, IHasItemGroup, IHasClassifications, IItemHasSupplier, IChksum, IIsSyncable
    {
        /// <summary>The names of this table's columns, for SQL built from them.</summary>
        public static class TableColumns
        {
            public const string ContactID = "ContactID";
            public const string Description = "Description";
            public const string ID = "ID";
            public const string ItemDate = "ItemDate";
            public const string ItemType = "ItemType";
            public const string JobID = "JobID";
            public const string PartRef = "PartRef";
            public const string ProductAllocationID = "ProductAllocationID";
            public const string StatusClassificationID = "StatusClassificationID";
            public const string SupplierID = "SupplierID";
        }

        #region Instance variables needed for GARRORA Compare
        //Job Item
        private int _JobID = 0;
        /// <summary>
        /// Quantity for free-text items only. Once a product allocation exists, Quantity reads and
        /// writes the allocation's quantity, and this field is left as it was loaded.
        /// </summary>
        private decimal _Quantity = 0;
        /// <summary>
        /// Stored dispatched count. DispatchedStockQty uses it only when the item is not a stocked
        /// product line; for stocked lines the value is summed from the batch lines instead.
        /// </summary>
        private decimal _QuantityDispatched = 0;
        /// <summary>
        /// Unit price before markup. Total uses it for material and misc items.
        /// </summary>
        private decimal _Price = 0;
        /// <summary>
        /// Markup as a percentage: 25 means 25% over Price for materials. For time items it is kept
        /// in step with the cost and charge-out rates, and DiscountAmount reads a negative value as
        /// a discount.
        /// </summary>
        private decimal _Markup = 0;
        private decimal _Total = 0;
        /// <summary>
        /// Divisor for material quantities. The field starts at 0. The getter reads 0 or less as 1,
        /// and the setter and LoadDataSpecific store 1 in place of such values.
        /// </summary>
        private int _UnitOfSale = 0;
        /// <summary>
        /// Starts as Unknown. Total and CostTotal give 0 for Unknown, and a non-draft save throws
        /// until a real type is set.
        /// </summary>
        private eItemType _ItemType = eItemType.Unknown;
        /// <summary>
        /// Sort position inside the item's group. GroupAndItemOrder combines it with the group
        /// order.
        /// </summary>
        private decimal _ItemOrder = 0;
        private string _PartRef;
        private string _Description;
        /// <summary>
        /// DateTime.MinValue until it is set. A live save rejects MinValue, and on save the date
        /// part of StartTime and EndTime is replaced with this date.
        /// </summary>
        private DateTime _ItemDate;
        /// <summary>
        /// On save the date part is replaced with ItemDate's date. The overnight case in
        /// CalcHrsDuration uses only the times of day.
        /// </summary>
        private DateTime _StartTime;
        private DateTime _EndTime;
        /// <summary>
        /// The four travel times default to today's midnight. On a new item both ends of each leg
        /// are therefore equal, and each leg adds 0 hours until real times are set.
        /// </summary>
        private DateTime _OutwardTravelStartTime = DateTime.Today.Date;
        private DateTime _OutwardTravelEndTime = DateTime.Today.Date;
        private DateTime _ReturnTravelStartTime = DateTime.Today.Date;
        private DateTime _ReturnTravelEndTime = DateTime.Today.Date;
        /// <summary>
        /// Travel time in decimal hours. Setting any of the four travel times overwrites it with
        /// the sum of both legs. It can also be set directly through TravelTimeDecimal or
        /// TravelTimeDateTime.
        /// </summary>
        private decimal _TravelTime = 0;
        /// <summary>
        /// When true, the travel rate getters return the work rates. The travel fields keep their
        /// own values underneath, and the travel setters still write them.
        /// </summary>
        private bool _TravelAtWorkRates = false;
        private decimal _Mileage = 0;
        /// <summary>
        /// Per-unit cost for material and misc items. CostTotal uses it unless PO costing applies.
        /// </summary>
        private decimal _CostEach = 0;
        private decimal _CostRate = 0;
        private decimal _CostTotal = 0;
        private int _ContactID = 0;
        private int _ContactCompanyID = 0;
        private int _TaxCodeID = 0;
        private decimal _TaxRate = 0;
        private decimal _TaxAmount = 0;
        private decimal _TaxAmountNotRounded = 0;
        /// <summary>
        /// When true and at least one qualifying PO item exists, CostTotal returns the PO total in
        /// job currency instead of computing cost from this item's own figures.
        /// </summary>
        private bool _CostFromPOItem = false;
        /// <summary>
        /// The six rate sets below share one shape. Each has a description, FirstX (the size of the
        /// first block, in hours or miles), FirstXRate (the price for the whole block) and Rate
        /// (the price per unit after the block). Charge-out sets feed Total; cost sets feed
        /// CostTotal.
        /// </summary>
        private string _ChargeOutRate_Description;
        private decimal _ChargeOutRate_FirstX = 0;
        private decimal _ChargeOutRate_FirstXRate = 0;
        private decimal _ChargeOutRate_Rate = 0;
        private string _CostRate_Description;
        private decimal _CostRate_FirstX = 0;
        private decimal _CostRate_FirstXRate = 0;
        private decimal _CostRate_Rate = 0;
        private string _TravelChargeOutRate_Description;
        private decimal _TravelChargeOutRate_FirstX = 0;
        private decimal _TravelChargeOutRate_FirstXRate = 0;
        private decimal _TravelChargeOutRate_Rate = 0;
        private string _TravelCostRate_Description;
        private decimal _TravelCostRate_FirstX = 0;
        private decimal _TravelCostRate_FirstXRate = 0;
        private decimal _TravelCostRate_Rate = 0;
        private string _MileageChargeOutRate_Description;
        private decimal _MileageChargeOutRate_FirstX = 0;
        private decimal _MileageChargeOutRate_FirstXRate = 0;
        private decimal _MileageChargeOutRate_Rate = 0;
        private string _MileageCostRate_Description;
        private decimal _MileageCostRate_FirstX = 0;
        private decimal _MileageCostRate_FirstXRate = 0;
        private decimal _MileageCostRate_Rate = 0;
        /// <summary>
        /// Travel dates are kept apart from the travel times. A year of 1900 marks a date as unset.
        /// ItemDate's setter copies the new item date into any travel date that is unset or equal
        /// to the old item date.
        /// </summary>
        private DateTime _OutwardTravelDate;
        private DateTime _ReturnTravelDate;
        private int _SupplierID = 0;
        /// <summary>
        /// Filled by the Supplier getter from SupplierID. It is null when the ID is 0 or the record
        /// is missing.
        /// </summary>
        private TCompany _Supplier = null;
        [GarroraCacheFlag]
        public bool Supplier_CACHED = false;

        /// <summary>
        /// Built once by the ClassificationContainer getter and reused until
        /// ClassificationContainer_CACHED is cleared.
        /// </summary>
        private TClassificationContainer _ClassificationContainer = null;
        [GarroraCacheFlag]
        public bool ClassificationContainer_CACHED = false;

        /// <summary>
        /// The group the item belongs to. When the item has a grouped parent, Total and CostTotal
        /// are multiplied by that group's quantity.
        /// </summary>
        private int _GroupID = 0;
        private TItemGroup _ItemGroup = null;
        [GarroraCacheFlag]
        public bool ItemGroup_CACHED = false;

        //Product Location
        private int _LocationID = 0;

        /// <summary>
        /// Stored and serialised as given. No calculation in this class reads it.
        /// </summary>
        private decimal _v3Total = 0;
        /// <summary>
        /// Decimal hours worked. CalcHrsDuration overwrites it whenever StartTime or EndTime
        /// changes. It can also be set directly through HoursDurationDecimal or
        /// HoursDurationDateTime.
        /// </summary>
        private decimal _HoursDurationDecimal = 0;
        private int _StatusClassificationID = 0;
        /// <summary>
        /// Private flag. StatusClassificationID's setter clears it so that the classification is
        /// read again.
        /// </summary>
        [GarroraCacheFlag]
        bool StatusClassification_CACHED = false;
        private TClassification _StatusClassification = null;

        /// <summary>
        /// Holds the location looked up from LocationID.
        /// </summary>
        private TProductLocation _PreferredLocation = null;
        [GarroraCacheFlag]
        public bool PreferredLocation_CACHED = false;

        //Job Item
        private string _Description_PlainText;
        /// <summary>
        /// Description's setter clears this flag so the plain text is rebuilt on the next read.
        /// Description_PlainText's setter sets it, because that setter fills the text directly.
        /// </summary>
        [GarroraCacheFlag]
        bool Description_PlainText_CACHED = false;
        /// <summary>
        /// Formatted form of the description. It is saved in its own column and passed to
        /// GetPlainText.
        /// </summary>
        private string _Description_Formatted;

        #endregion

        #region Stored Procedure Vars

        // Parent TJob fields
        private TJob _Job = null;
        /// <summary>
        /// Public, so code outside this class can clear it and make Job resolve again from the
        /// parent or JobID.
        /// </summary>
        [GarroraCacheFlag]
        public bool Job_CACHED = false;

        /// <summary>
        /// Linked invoice items, loaded through TLinker on first read. Invoiced is true when this
        /// list is not empty.
        /// </summary>
        private List<TInvoiceItem> _InvoiceItems = null;
        [GarroraCacheFlag]
        public bool InvoiceItems_CACHED = false;

        /// <summary>
        /// Filtered list of linked PO items. ClearPOItemsCACHEDFlag resets the flag, so the next
        /// read rescans the links.
        /// </summary>
        private List<TPurchaseOrderItem> _POItems = null;
        [GarroraCacheFlag]
        public bool POItems_CACHED = false;

        /// <summary>
        /// Loaded by TaxCode from TaxCodeID. TaxCodeID's setter clears the flag.
        /// </summary>
        private TTaxCode _TaxCode;
        [GarroraCacheFlag]
        public bool TaxCode_CACHED = false;

        /// <summary>
        /// ContactID's setter drops this object and clears the flag, so Contact reads the new
        /// contact on next access.
        /// </summary>
        private TContact _Contact = null;
        [GarroraCacheFlag]
        public bool Contact_CACHED = false;

        /// <summary>
        /// ContactCompanyID's setter drops this object and clears the flag in the same way.
        /// </summary>
        private TCompany _ContactCompany = null;
        [GarroraCacheFlag]
        public bool ContactCompany_CACHED = false;

        /// <summary>
        /// The root is found once by FindRoot for a TJob ancestor and then kept. No code in this
        /// class resets it.
        /// </summary>
        private TBase _Root = null;
        #endregion

        /// <summary>
        /// Both overrides give TBase the static names taken from the object metadata when the class
        /// loads.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #region IItemHasSupplier implimentation
        /// <summary>
        /// Not written by UpdateSpecific or read by LoadDataSpecific, so it is held in memory only.
        /// </summary>
        public bool IsSendToAll { get; set; }
        /// <summary>
        /// A changed ID clears Supplier_CACHED so Supplier reads the new company on next access. A
        /// value that propertyChangeChecks rejects leaves the cache as it is.
        /// </summary>
        public int SupplierID
        {
            get { return _SupplierID; }
            set
            {
                if (propertyChangeChecks(this, _SupplierID, value))
                {
                    _SupplierID = value;
                    Supplier_CACHED = false;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Empty string when there is no supplier, so reports never see null.
        /// </summary>
        [GarroraReportOptions(true, false, "Supplier")]
        public string SupplierString
        {
            get
            {
                if (Supplier == null) return "";
                else return Supplier.DisplayName;
            }
        }
        /// <summary>
        /// Reads archived companies too, so a supplier archived after use still shows. A missing
        /// record leaves null and is still marked cached, so it is not retried until SupplierID
        /// changes.
        /// </summary>
        public TCompany Supplier
        {
            get
            {
                if (!Supplier_CACHED)
                {
                    _Supplier = null;

                    if (SupplierID > 0) try { this._Supplier = new TCompany(SupplierID, eReadOptions.Archived); }
                        catch (RecordNotFoundException) { }

                    Supplier_CACHED = true;
                }
                return _Supplier;
            }
        }
        #endregion

        /// <summary>
        /// The container covers this item's own classifications plus the job sheet's, which are
        /// passed as an extra table keyed by JobID. It is built once and reused until
        /// ClassificationContainer_CACHED is cleared.
        /// </summary>
        public TClassificationContainer ClassificationContainer
        {
            get
            {
                Utils.DebugGetter(ClassificationContainer_CACHED, this._ID, "TInvoice.ClassificationContainer");

                if (ClassificationContainer_CACHED) return this._ClassificationContainer;

                List<TableIDPair> extraTables = new List<TableIDPair>();
                extraTables.Add(new TableIDPair() { Table = eClassificationTableName.JobSheet, TableID = this.JobID });

                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.UNKNOWN, this._ID, extraTables);
                ClassificationContainer_CACHED = true;

                return _ClassificationContainer;
            }
        }

        /// <summary>
        /// UNKNOWN is the main table, with the job sheet as the only extra table. This matches what
        /// ClassificationContainer builds.
        /// </summary>
        public eClassificationTableName ClassificationTable { get { return eClassificationTableName.UNKNOWN; } }

        /// <summary>
        /// A new list is returned on each call, so callers may change it freely.
        /// </summary>
        public List<eClassificationTableName> ExtraClassificationTables
        {
            get
            {
                return new List<eClassificationTableName>() { 
                    eClassificationTableName.JobSheet
                };
            }
        }

        #region Job Item Report Fields
        /// <summary>
        /// Serial numbers come from the batch lines when stock is controlled or there is no
        /// allocation. Without an allocation BatchSummary is empty, so the result is an empty
        /// string. Otherwise the allocation's own serial number text is returned.
        /// </summary>
        [GarroraReportOptions(true, false, "Serial No/s")]
        public string SerialNos
        {
            get
            {
                if (this.ControlsStock || ProductAllocation == null)
                {
                    // batch will contain duplicate batch entries for multiple serial number items
                    List<string> serialNos = this.BatchSummary.FindAll(o => o.BatchLocationLink != null && !string.IsNullOrEmpty(o.BatchLocationLink.SerialNo)).Select(o => o.BatchLocationLink.SerialNo).Distinct().ToList();
                    // Joined with ", ": lines carrying A, A and B give "A, B", because Distinct
                    // removed the repeat.
                    StringBuilder returnItem = new StringBuilder();
                    foreach (string serialNo in serialNos)
                    {
                        if (returnItem.Length == 0) returnItem.Append(serialNo);
                        else
                            returnItem.Append(", " + serialNo);
                    }
                    return returnItem.ToString();
                }
                return this.ProductAllocation.StockControllerItemSerialNumbers;
            }
        }

        /// <summary>
        /// Distinct BIN references of the batch lines' locations, in first-seen order, joined with
        /// ", ". Lines without a location are skipped, and no locations give an empty string.
        /// </summary>
        [GarroraReportOptions(true, true, "BIN Ref")]
        public string BINRef
        {
            get
            {
                string binRef = "";
                List<string> allBinRef = new List<string>();

                foreach (BatchDispatchedQty bdq in BatchSummary)
                {
                    if (bdq.ProductLocation != null && !allBinRef.Contains(bdq.ProductLocation.BINRef_ForProductContext)) allBinRef.Add(bdq.ProductLocation.BINRef_ForProductContext);
                }
                if (allBinRef.Count == 1) binRef = allBinRef[0];
                else
                {
                    for (int i = 0; i < allBinRef.Count; i++)
                    {
                        if (i == 0) binRef += allBinRef[i];
                        else
                            binRef += ", " + allBinRef[i];
                    }
                }
                return binRef;
            }
        }

        /// <summary>
        /// The enum name, such as "Time", used as a grouping key. ItemTypeString gives the display
        /// text with a fallback for other values.
        /// </summary>
        public string GroupedItemType { get { return this.ItemType.ToString(); } }

        /// <summary>
        /// 0 when the item has no group.
        /// </summary>
        public decimal GroupOrder { get { if (ItemGroup == null) return 0; return ItemGroup.Order; } }

        /// <summary>
        /// Clears the group cache and recalculates tax, because Total multiplies by the group's
        /// quantity when the item sits in a grouped parent.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int GroupID
        {
            get { return _GroupID; }
            set
            {
                if (propertyChangeChecks(this, _GroupID, value))
                {
                    _GroupID = value;
                    ItemGroup_CACHED = false;

                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        public TItemGroup ItemGroup
        {
            get
            {
                if (!ItemGroup_CACHED)
                {
                    // Inside a parent with groups, the group is looked up among the parent's
                    // in-memory groups rather than read from the database.
                    if (ParentObject != null && ParentObject is IHasGroupedItems)
                    {
                        TItemGroup foundItemGroup = ((IHasGroupedItems)ParentObject).ItemGroups.Find(o => o.ID == GroupID);
                        _ItemGroup = foundItemGroup;
                    }
                    else
                    {
                        // Outside a grouped parent, the group is read from the database by ID,
                        // archived groups included. An ID of 0 or a missing record gives null,
                        // which stays cached until GroupID changes.
                        _ItemGroup = null;
                        if (GroupID > 0) try { _ItemGroup = new TItemGroup(GroupID, eReadOptions.Archived); }
                            catch (RecordNotFoundException) { }
                    }
                    ItemGroup_CACHED = true;
                }

                return _ItemGroup;
            }
        }

        /// <summary>
        /// Both branches give Job.CallDate. The result is the job's call date, or null when there
        /// is no job or no call date.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Call Date/Time", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime? JobCallDate
        {
            get
            {
                if (Job != null && Job.CallDate.HasValue) return Job.CallDate.Value;

                if (Job != null) return Job.CallDate;

                return null;
            }
        }

        /// <summary>
        /// Date part only, for the date-only report column.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Call Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? JobCallDateOnly
        {
            get
            {
                if (Job != null && Job.CallDate.HasValue) return Job.CallDate.Value.Date;

                return null;
            }
        }

        /// <summary>
        /// Returns the full call date and time. The TimeOnly display format is what hides the date.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Call Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        public DateTime? JobCallTimeOnly
        {
            get
            {
                if (Job != null && Job.CallDate.HasValue) return Job.CallDate.Value;

                return null;
            }
        }
        /// <summary>
        /// StartTime minus the call date, rebuilt from its days, hours, minutes and seconds, so
        /// fractions of a second are dropped. A call at 09:00 and a start at 10:30 give 1:30:00. A
        /// start before the call gives a negative span. No call date, or any exception, gives zero.
        /// </summary>
        [GarroraReportOptions(true, false, "Duration between Call and engineer start time")]
        public TimeSpan JobCallEngineerStartDiff
        {
            get
            {
                try
                {
                    if (JobCallDate.HasValue) return new TimeSpan(StartTime.Subtract(JobCallDate.Value).Days, StartTime.Subtract(JobCallDate.Value).Hours, StartTime.Subtract(JobCallDate.Value).Minutes, StartTime.Subtract(JobCallDate.Value).Seconds);
                    return new TimeSpan(0, 0, 0);
                }
                catch
                {
                    return new TimeSpan(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Dates only. Changing them does not recompute TravelTimeDecimal, which depends on the
        /// four travel times alone.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime OutwardTravelDate
        {
            get { return _OutwardTravelDate; }
            set
            {
                if (propertyChangeChecks(this, _OutwardTravelDate, value))
                {
                    _OutwardTravelDate = value;

                    afterPropertyChanged();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime ReturnTravelDate
        {
            get { return _ReturnTravelDate; }
            set
            {
                if (propertyChangeChecks(this, _ReturnTravelDate, value))
                {
                    _ReturnTravelDate = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Each of the four travel time setters recomputes TravelTimeDecimal from both legs, and
        /// that setter recalculates tax.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime OutwardTravelStartTime
        {
            get { return _OutwardTravelStartTime; }
            set
            {
                if (propertyChangeChecks(this, _OutwardTravelStartTime, value))
                {
                    _OutwardTravelStartTime = value;

                    // recalc travel time from outward & return
                    CalcTravelTimeFromOutwardAndReturn();

                    afterPropertyChanged();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime OutwardTravelEndTime
        {
            get { return _OutwardTravelEndTime; }
            set
            {
                if (propertyChangeChecks(this, _OutwardTravelEndTime, value))
                {
                    _OutwardTravelEndTime = value;

                    // recalc travel time from outward & return
                    CalcTravelTimeFromOutwardAndReturn();

                    afterPropertyChanged();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime ReturnTravelStartTime
        {
            get { return _ReturnTravelStartTime; }
            set
            {
                if (propertyChangeChecks(this, _ReturnTravelStartTime, value))
                {
                    _ReturnTravelStartTime = value;

                    // recalc travel time from outward & return
                    CalcTravelTimeFromOutwardAndReturn();

                    afterPropertyChanged();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime ReturnTravelEndTime
        {
            get { return _ReturnTravelEndTime; }
            set
            {
                if (propertyChangeChecks(this, _ReturnTravelEndTime, value))
                {
                    _ReturnTravelEndTime = value;

                    // recalc travel time from outward & return
                    CalcTravelTimeFromOutwardAndReturn();

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Each leg is measured by time of day. If the end time of day is not earlier than the
        /// start, the leg is treated as same-day; otherwise the end falls on the next day. Spans
        /// become hours plus minutes/60 rounded to 2 places, so seconds are ignored and 20 minutes
        /// counts as 0.33.
        /// </summary>
        private void CalcTravelTimeFromOutwardAndReturn()
        {
            decimal outwardTravel = 0;
            if (this.OutwardTravelStartTime != null && this.OutwardTravelEndTime != null)
            {

                // which date is later
                if (this.OutwardTravelStartTime.TimeOfDay <= this.OutwardTravelEndTime.TimeOfDay)
                {
                    // Example: 08:00 to 09:40 gives 1 + 0.67 = 1.67 hours.
                    TimeSpan span = this.OutwardTravelEndTime - this.OutwardTravelStartTime;
                    outwardTravel = Convert.ToDecimal(span.Hours) + Math.Round(Convert.ToDecimal(span.Minutes) / 60, 2);
                }
                else
                {
                    // Overnight leg: the end's time of day is placed on the day after the start's
                    // date. 23:30 to 01:15 gives 1h45m, so 1.75 hours.
                    TimeSpan span = this.OutwardTravelStartTime.Date.AddDays(1).AddTicks(this.OutwardTravelEndTime.TimeOfDay.Ticks) - this.OutwardTravelStartTime;
                    outwardTravel = Convert.ToDecimal(span.Hours) + Math.Round(Convert.ToDecimal(span.Minutes) / 60, 2);
                }
            }
            decimal returnTravel = 0;

            if (this.ReturnTravelStartTime != null && this.ReturnTravelEndTime != null)
            {
                // which date is later
                if (this.ReturnTravelStartTime.TimeOfDay <= this.ReturnTravelEndTime.TimeOfDay)
                {
                    // The return leg follows the same rules as the outward leg.
                    TimeSpan span = this.ReturnTravelEndTime - this.ReturnTravelStartTime;
                    returnTravel = Convert.ToDecimal(span.Hours) + Math.Round(Convert.ToDecimal(span.Minutes) / 60, 2);
                }
                else
                {
                    TimeSpan span = this.ReturnTravelStartTime.Date.AddDays(1).AddTicks(this.ReturnTravelEndTime.TimeOfDay.Ticks) - this.ReturnTravelStartTime;
                    returnTravel = Convert.ToDecimal(span.Hours) + Math.Round(Convert.ToDecimal(span.Minutes) / 60, 2);
                }
            }

            // Assigned through the property setter, so the change is checked, tax is recalculated
            // and the change event is raised. An outward leg of 1.75 and a return leg of 0.5 give
            // 2.25.
            this.TravelTimeDecimal = outwardTravel + returnTravel;
        }

        /// <summary>
        /// Writes the six backing fields directly. propertyChangeChecks is not called, no change
        /// event is raised, and TravelTimeDecimal is not recomputed. Callers that need the travel
        /// hours updated must set TravelTimeDecimal or one of the travel time properties
        /// afterwards.
        /// </summary>
        public void SetOutwardAndReturnTravelTimes(DateTime outwardDate, DateTime outwardStartTime, DateTime outwardEndTime, DateTime returnDate, DateTime returnStartTime, DateTime returnEndTime)
        {
            this._OutwardTravelDate = outwardDate;
            this._OutwardTravelStartTime = outwardStartTime;
            this._OutwardTravelEndTime = outwardEndTime;

            this._ReturnTravelDate = returnDate;
            this._ReturnTravelStartTime = returnStartTime;
            this._ReturnTravelEndTime = returnEndTime;
        }

        /// <summary>
        /// The setter calls propertyChangeChecks without arguments, stores the value whatever that
        /// call returns, and raises no afterPropertyChanged.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public decimal v3Total
        {
            get
            {
                return _v3Total;
            }
            set
            {
                propertyChangeChecks();
                _v3Total = value;
            }
        }
        /// <summary>
        /// Null for non-time items, so the Hours report column stays blank for materials and misc.
        /// </summary>
        [GarroraReportOptions(true, true, "Hours")]
        public decimal? HoursDurationDecimal_Display
        {
            get
            {
                if (this.ItemType != eItemType.Time) return null;
                return HoursDurationDecimal;
            }
        }

        /// <summary>
        /// Direct sets recalculate tax, because WorkTotal uses these hours. A later StartTime or
        /// EndTime change overwrites this value with one computed from the times.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public decimal HoursDurationDecimal
        {
            get { return _HoursDurationDecimal; }
            set
            {
                if (propertyChangeChecks(this, _HoursDurationDecimal, value))
                {
                    _HoursDurationDecimal = value;

                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// 0 when the job is missing.
        /// </summary>
        [GarroraReportOptions(true, true, "Job Callout", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal JobCallout
        {
            get
            {
                if (Job == null) return 0;
                return Job.Callout;
            }
        }

        /// <summary>
        /// StatusClassification_CACHED is cleared only when propertyChangeChecks accepts the new
        /// value.
        /// </summary>
        [DataMember]
        public int StatusClassificationID
        {
            get { return _StatusClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _StatusClassificationID, value))
                {
                    _StatusClassificationID = value;
                    StatusClassification_CACHED = false;
                }
                afterPropertyChanged();
            }
        }

        /// <summary>
        /// Empty string when no classification is found.
        /// </summary>
        public string StatusClassificationDescription
        {
            get
            {
                if (this.StatusClassification == null) return "";
                return this.StatusClassification.Description;
            }
        }

        /// <summary>
        /// There is no guard on the ID, so 0 is also looked up, and a missing record leaves null.
        /// Archived classifications are included. The result stays cached until
        /// StatusClassificationID changes.
        /// </summary>
        public TClassification StatusClassification
        {
            get
            {
                if (!StatusClassification_CACHED)
                {
                    _StatusClassification = null;
                    try { _StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived); }
                    catch (RecordNotFoundException) { }
                    StatusClassification_CACHED = true;
                }
                return _StatusClassification;
            }
        }

        /// <summary>
        /// The job report fields that follow fall back to an empty string, null or false when Job
        /// cannot be resolved. Items whose job is missing therefore still produce report rows.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Actual Work Done (Plain Text)")]
        public string JobActualWorkDone_PlainText
        {
            get
            {
                if (this.Job == null) return "";
                return this.Job.ActualWorkDone_PlainText;
            }
        }
        [GarroraReportOptions(true, false, "Job Work To Be Done (Plain Text)")]
        public string JobDescription_PlainText
        {
            get
            {
                if (this.Job == null) return "";
                return this.Job.Description_PlainText;
            }
        }
        [GarroraReportOptions(true, false, "Job Notes (Plain Text)")]
        public string JobNotes_PlainText
        {
            get
            {
                if (this.Job == null) return "";
                return this.Job.Notes_PlainText;
            }
        }
        /// <summary>
        /// The job number's ToString, or an empty string when there is no job.
        /// </summary>
        [GarroraReportOptions(true, true, "Job No")]
        public string JobNumber
        {
            get
            {
                if (this.Job != null) return Job.JobNumber.ToString();
                return "";
            }
        }
        [GarroraReportOptions(true, false, "Job Prefix")]
        public string JobPrefix
        {
            get
            {
                if (Job != null) return Job.Prefix;
                return "";
            }
        }
        /// <summary>
        /// Goes through Company, which comes from the job, so no job means an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Account Manager")]
        public string AccountManager
        {
            get
            {
                if (this.Company != null) return Company.AccountManagerText;
                return string.Empty;
            }
        }
        [GarroraReportOptions(true, true, "Company")]
        public string CompanyName
        {
            get
            {
                if (this.Company == null) return "";
                return this.Company.DisplayName;
            }
        }
        [GarroraReportOptions(true, false, "Location Address")]
        public string LocationAddressText
        {
            get
            {
                if (this.Job == null) return "";
                return Job.LocationAddressAsString;
            }
        }

        [GarroraReportOptions(true, false, "Location Address Description")]
        public string LocationAddressDescription
        {
            get
            {
                if (this.Job == null) return "";
                return Job.LocationAddressDescription;
            }
        }
        /// <summary>
        /// Town, county, postcode and site reference each need both the job and its location
        /// address. If either is missing, the result is an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Location Address Town")]
        public string LocationAddressTown
        {
            get
            {
                if (this.Job == null) return "";
                if (this.Job.LocationAddress == null) return "";
                return this.Job.LocationAddress.Town;
            }
        }
        [GarroraReportOptions(true, false, "Location Address County")]
        public string LocationAddressCounty
        {
            get
            {
                if (this.Job == null) return "";
                if (this.Job.LocationAddress == null) return "";
                return this.Job.LocationAddress.County;
            }
        }
        [GarroraReportOptions(true, false, "Location Address Postcode")]
        public string LocationAddressPostcode
        {
            get
            {
                if (this.Job == null) return "";
                if (this.Job.LocationAddress == null) return "";
                return Job.LocationAddress.Postcode;
            }
        }
        /// <summary>
        /// The location and invoice companies are taken from the job through the properties at the
        /// end of this region.
        /// </summary>
        [GarroraReportOptions(true, false, "Location Company")]
        public string LocationCompanyName
        {
            get
            {
                if (this.LocationCompany == null) return "";
                return this.LocationCompany.DisplayName;
            }
        }
        [GarroraReportOptions(true, false, "Invoice Company")]
        public string InvoiceCompanyName
        {
            get
            {
                if (this.InvoiceCompany == null) return "";
                return this.InvoiceCompany.DisplayName;
            }
        }
        [GarroraReportOptions(true, false, "Invoice Number")]
        public string InvoiceNumber
        {
            get
            {
                if (this.Job != null) return Job.InvoiceNumber;
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Job Title")]
        public string JobTitle
        {
            get
            {
                if (this.Job == null) return "";
                return Job.Title;
            }
        }
        [GarroraReportOptions(true, false, "Our Ref")]
        public string OurRef
        {
            get
            {
                if (this.Job == null) return "";
                return Job.JobRef;
            }
        }
        [GarroraReportOptions(true, false, "Cust Ref")]
        public string OrderRef
        {
            get
            {
                if (this.Job == null) return "";
                return Job.OrderRef;
            }
        }
        [GarroraReportOptions(true, false, "Job Category")]
        public string JobCategory
        {
            get
            {
                if (this.Job == null) return "";
                if (Job.CategoryClassification == null) return "";
                return Job.CategoryClassification.Description;
            }
        }
        [GarroraReportOptions(true, false, "Job Fault Code")]
        public string JobFaultCode
        {
            get
            {
                if (this.Job == null) return "";
                if (Job.FaultCodeClassification == null) return "";
                return Job.FaultCodeClassification.Description;
            }
        }
        [GarroraReportOptions(true, false, "Job Status")]
        public string JobJobStatus
        {
            get
            {
                if (this.Job == null) return "";
                if (Job.StatusClassification == null) return "";
                return Job.StatusClassification.Description;
            }
        }
        /// <summary>
        /// Nullable, so a missing job reads as null rather than as not invoiced.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Invoiced")]
        public bool? JobInvoiced
        {
            get
            {
                if (this.Job != null) return Job.Invoiced;
                return null;
            }
        }
        /// <summary>
        /// A missing job reads as not complete.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Complete")]
        public bool JobComplete
        {
            get
            {
                if (this.Job == null) return false;
                return Job.Complete;
            }
        }
        [GarroraReportOptions(true, false, "Job Complete Date")]
        public DateTime? JobCompleteDate
        {
            get
            {
                if (this.Job == null) return null;
                return Job.CompleteDate;
            }
        }
        [GarroraReportOptions(true, false, "Site Ref")]
        public string JobSiteReference
        {
            get
            {
                if (this.Job == null) return "";
                if (Job.LocationAddress == null) return "";
                return Job.LocationAddress.Reference;
            }
        }
        /// <summary>
        /// Company, LocationCompany and InvoiceCompany are not cached here. Each read goes through
        /// Job, which is cached.
        /// </summary>
        public TCompany Company
        {
            get
            {
                TCompany co = null;
                if (Job != null) co = Job.Company;
                return co;
            }
        }
        public TCompany LocationCompany
        {
            get
            {
                TCompany co = null;
                if (Job != null) co = Job.LocationCompany;
                return co;
            }
        }
        public TCompany InvoiceCompany
        {
            get
            {
                TCompany co = null;
                if (Job != null) co = Job.InvoiceCompany;
                return co;
            }
        }
        #endregion

        #region Other public report fields.
        public bool PerformAllocationDeallocationOnSave { get; set; }

        public BatchInfoContainer PreferredBatchInfo { get; set; }
        #endregion

        /// <summary>
        /// Returns true if the item's product allocation controls stock
        /// </summary>
        public bool ControlsStock
        {
            get
            {
                if (ProductAllocation == null) return false;
                return ProductAllocation.ControlsStock;
            }
        }

        /// <summary>
        /// For material and misc items, DisplayName shows the part ref before the description.
        /// </summary>
        [GarroraReportOptions(true, true, "Part Ref")]
        [DatabaseFieldName("PartRef")]
        [DataMember]
        public string PartRef
        {
            get { return _PartRef; }
            set
            {
                if (propertyChangeChecks(this, _PartRef, value))
                {
                    _PartRef = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Time items read as contact, start date, end date and time, then the plain description,
        /// joined by " - ". The contact part is left out when there is none. Material and misc
        /// items read as part ref then description. Unknown types give an empty string.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                string ret = "";

                switch (this.ItemType)
                {
                    case eItemType.Time:
                        if (!string.IsNullOrEmpty(ContactName)) ret += ContactName + " - ";
                        // "d" gives the short date and "g" gives the short date and time, both in
                        // the current culture.
                        ret += StartTime.ToString("d") + " - ";
                        ret += EndTime.ToString("g") + " - ";
                        ret += this.Description_PlainText;
                        break;
                    case eItemType.Material:
                    case eItemType.Misc:
                        if (!string.IsNullOrEmpty(PartRef)) ret += PartRef + " - ";
                        ret += this.Description_PlainText;
                        break;
                    default:
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Stores the HTML text, and null reads as an empty string. Setting it clears the
        /// plain-text cache but leaves Description_Formatted unchanged.
        /// </summary>
        [Spellcheck(SpellcheckAttribute.eTextFieldType.HTML, false)]
        public string Description
        {
            get
            {
                if (_Description == null) return "";
                return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    Description_PlainText_CACHED = false;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Empty when no location is set or found.
        /// </summary>
        [GarroraReportOptions(true, false, "Preferred Location")]
        public string PreferredLocationDescription
        {
            get
            {
                if (PreferredLocation == null) return "";
                return PreferredLocation.Description;
            }
        }
        /// <summary>
        /// A LocationID of 0 gives null. The lookup uses Any_USE_WITH_CARE read options, and a
        /// missing record leaves null.
        /// </summary>
        public TProductLocation PreferredLocation
        {
            get
            {
                if (!PreferredLocation_CACHED)
                {
                    this._PreferredLocation = null;
                    if (this.LocationID > 0)
                    {

                        try { _PreferredLocation = new TProductLocation(LocationID, eReadOptions.Any_USE_WITH_CARE); }
                        catch (RecordNotFoundException) { }
                    }
                }

                return _PreferredLocation;
            }
        }
        /// <summary>
        /// Clears PreferredLocation_CACHED when the value changes.
        /// </summary>
        [DataMember]
        public int LocationID
        {
            get { return _LocationID; }
            set
            {
                if (propertyChangeChecks(this, _LocationID, value))
                {
                    _LocationID = value;
                    PreferredLocation_CACHED = false;
                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The getter passes both stored forms to TBase.GetPlainText, along with the cache field
        /// and flag by reference. The setter writes the same text into the HTML, plain and
        /// formatted forms and marks the cache valid, so setting plain text replaces any
        /// formatting.
        /// </summary>
        [GarroraReportOptions(true, true, "Description")]

        [DataMember]
        public string Description_PlainText
        {
            get
            { return TBase.GetPlainText(Description, Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED); }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    _Description_PlainText = value;
                    _Description_Formatted = value;
                    Description_PlainText_CACHED = true;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Saved as its own column. Changing it does not clear the plain-text cache.
        /// </summary>
        public string Description_Formatted
        {
            get { return _Description_Formatted; }
            set
            {
                if (propertyChangeChecks(this, _Description_Formatted, value))
                {
                    _Description_Formatted = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Serialised as CostFromPOItem, so the wire name matches the column name even though the
        /// property name is plural.
        /// </summary>
        [DataMember(Name = "CostFromPOItem")]
        public bool CostFromPOItems
        {
            get { return _CostFromPOItem; }
            set
            {
                if (propertyChangeChecks(this, _CostFromPOItem, value))
                {
                    _CostFromPOItem = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Descriptions are labels only; no calculation reads them.
        /// </summary>
        [DatabaseFieldName("ChargeOutRate_Description")]
        [GarroraReportOptions(true, false, "Chargeout Rate Description")]
        [DataMember]
        public string ChargeOutRate_Description
        {
            get { return _ChargeOutRate_Description; }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_Description, value))
                {
                    _ChargeOutRate_Description = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Recalculates tax because WorkTotal uses FirstX to size the first block.
        /// </summary>
        [DataMember]
        public decimal ChargeOutRate_FirstX
        {
            get { return _ChargeOutRate_FirstX; }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_FirstX, value))
                {
                    _ChargeOutRate_FirstX = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The price for the whole first block, not per hour. WorkTotal prorates it by the hours
        /// worked within the block.
        /// </summary>
        [DataMember]
        public decimal ChargeOutRate_FirstXRate
        {
            get { return _ChargeOutRate_FirstXRate; }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_FirstXRate, value))
                {
                    _ChargeOutRate_FirstXRate = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// For time items with a positive cost rate, setting the charge-out rate recomputes markup
        /// as the percentage over cost: cost 40 and charge-out 50 give (10/40)*100 = 25.00. _Markup
        /// is written directly, so the Markup setter, which derives the rate from markup, is not
        /// triggered in return.
        /// </summary>
        [DataMember]
        public decimal ChargeOutRate_Rate
        {
            get { return _ChargeOutRate_Rate; }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_Rate, value))
                {

                    _ChargeOutRate_Rate = value;

                    if (this.ItemType == eItemType.Time && this.CostRate_Rate > 0)
                    {
                        this._Markup = Rounding.Round(((this.ChargeOutRate_Rate - this.CostRate_Rate) / this.CostRate_Rate) * 100, 2);
                    }

                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        [DatabaseFieldName("CostRate_Description")]
        [GarroraReportOptions(true, false, "Cost Rate Description")]
        [DataMember]
        public string CostRate_Description
        {
            get { return _CostRate_Description; }
            set
            {
                if (propertyChangeChecks(this, _CostRate_Description, value))
                {
                    _CostRate_Description = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Cost-side fields do not recalculate tax. Tax is taken from Total, which uses the
        /// charge-out rates, not the cost rates.
        /// </summary>
        [DataMember]
        public decimal CostRate_FirstX
        {
            get { return _CostRate_FirstX; }
            set
            {
                if (propertyChangeChecks(this, _CostRate_FirstX, value))
                {
                    _CostRate_FirstX = value;

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal CostRate_FirstXRate
        {
            get { return _CostRate_FirstXRate; }
            set
            {
                if (propertyChangeChecks(this, _CostRate_FirstXRate, value))
                {
                    _CostRate_FirstXRate = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Markup is recomputed from the existing charge-out rate: charge-out 60 and a new cost of
        /// 48 give 25.00. A cost rate of 0 or less leaves markup as it was, which avoids a division
        /// by zero. There is no tax recalculation, since Total does not change.
        /// </summary>
        [DataMember]
        public decimal CostRate_Rate
        {
            get { return _CostRate_Rate; }
            set
            {
                if (propertyChangeChecks(this, _CostRate_Rate, value))
                {

                    _CostRate_Rate = value;

                    if (this.ItemType == eItemType.Time && this.CostRate_Rate > 0)
                    {
                        this._Markup = Rounding.Round(((this.ChargeOutRate_Rate - this.CostRate_Rate) / this.CostRate_Rate * 100), 2);
                    }

                    afterPropertyChanged();
                }
            }
        }
        [DatabaseFieldName("TravelChargeOutRate_Description")]
        [GarroraReportOptions(true, false, "Travel Chargeout Rate Description")]
        [DataMember]
        public string TravelChargeOutRate_Description
        {
            get
            {
                // While TravelAtWorkRates is set, every travel rate getter returns the matching
                // work-rate field. The setters still write the travel fields, so a stored travel
                // value comes back once the flag is cleared.
                if (TravelAtWorkRates)
                    return _ChargeOutRate_Description;

                return _TravelChargeOutRate_Description;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_Description, value))
                {
                    _TravelChargeOutRate_Description = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// With TravelAtWorkRates set, the getter returns the work FirstX while the setter still
        /// writes the travel field. Reading back a value just set can therefore give a different
        /// number.
        /// </summary>
        [DataMember]
        public decimal TravelChargeOutRate_FirstX
        {
            get
            {
                if (TravelAtWorkRates) return _ChargeOutRate_FirstX;
                return _TravelChargeOutRate_FirstX;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_FirstX, value))
                {
                    _TravelChargeOutRate_FirstX = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal TravelChargeOutRate_FirstXRate
        {
            get
            {
                if (TravelAtWorkRates) return _ChargeOutRate_FirstXRate;
                return _TravelChargeOutRate_FirstXRate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_FirstXRate, value))
                {
                    _TravelChargeOutRate_FirstXRate = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Tax is recalculated because TravelTotal, part of Total for time items, uses this rate.
        /// </summary>
        [DataMember]
        public decimal TravelChargeOutRate_Rate
        {
            get
            {
                if (TravelAtWorkRates) return _ChargeOutRate_Rate;
                return _TravelChargeOutRate_Rate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_Rate, value))
                {
                    _TravelChargeOutRate_Rate = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        [DatabaseFieldName("TravelCostRate_Description")]
        [GarroraReportOptions(true, false, "Travel Cost Rate Description")]
        [DataMember]
        public string TravelCostRate_Description
        {
            get
            {
                if (TravelAtWorkRates) return _CostRate_Description;
                return _TravelCostRate_Description;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate_Description, value))
                {
                    _TravelCostRate_Description = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Cost-side travel fields follow TravelAtWorkRates in the same way. Like other cost
        /// fields, they do not touch tax.
        /// </summary>
        [DataMember]
        public decimal TravelCostRate_FirstX
        {
            get
            {
                if (TravelAtWorkRates) return _CostRate_FirstX;
                return _TravelCostRate_FirstX;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate_FirstX, value))
                {
                    _TravelCostRate_FirstX = value;

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal TravelCostRate_FirstXRate
        {
            get
            {
                if (TravelAtWorkRates) return _CostRate_FirstXRate;
                return _TravelCostRate_FirstXRate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate_FirstXRate, value))
                {
                    _TravelCostRate_FirstXRate = value;

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal TravelCostRate_Rate
        {
            get
            {
                if (TravelAtWorkRates) return _CostRate_Rate;
                return _TravelCostRate_Rate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate_Rate, value))
                {
                    _TravelCostRate_Rate = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Toggling this switches which rates TravelTotal uses, so tax is recalculated.
        /// </summary>
        [DataMember]
        public bool TravelAtWorkRates
        {
            get { return _TravelAtWorkRates; }
            set
            {
                if (propertyChangeChecks(this, _TravelAtWorkRates, value))
                {
                    _TravelAtWorkRates = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Mileage rates have no work-rate fallback. FirstX here is a number of miles.
        /// </summary>
        [DatabaseFieldName("MileageChargeOutRate_Description")]
        [GarroraReportOptions(true, false, "Mileage Chargeout Rate Description")]
        [DataMember]
        public string MileageChargeOutRate_Description
        {
            get { return _MileageChargeOutRate_Description; }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_Description, value))
                {
                    _MileageChargeOutRate_Description = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Recalculates tax because MileageTotal is part of Total for time items.
        /// </summary>
        [DataMember]
        public decimal MileageChargeOutRate_FirstX
        {
            get { return _MileageChargeOutRate_FirstX; }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_FirstX, value))
                {
                    _MileageChargeOutRate_FirstX = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal MileageChargeOutRate_FirstXRate
        {
            get { return _MileageChargeOutRate_FirstXRate; }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_FirstXRate, value))
                {
                    _MileageChargeOutRate_FirstXRate = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal MileageChargeOutRate_Rate
        {
            get { return _MileageChargeOutRate_Rate; }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_Rate, value))
                {
                    _MileageChargeOutRate_Rate = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        [DatabaseFieldName("MileageCostRate_Description")]
        [GarroraReportOptions(true, false, "Mileage Cost Rate Description")]
        [DataMember]
        public string MileageCostRate_Description
        {
            get { return _MileageCostRate_Description; }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_Description, value))
                {
                    _MileageCostRate_Description = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Mileage cost fields feed only MileageCostTotal and CostTotal, so they leave tax alone.
        /// </summary>
        [DataMember]
        public decimal MileageCostRate_FirstX
        {
            get { return _MileageCostRate_FirstX; }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_FirstX, value))
                {
                    _MileageCostRate_FirstX = value;

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal MileageCostRate_FirstXRate
        {
            get { return _MileageCostRate_FirstXRate; }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_FirstXRate, value))
                {
                    _MileageCostRate_FirstXRate = value;

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal MileageCostRate_Rate
        {
            get { return _MileageCostRate_Rate; }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_Rate, value))
                {
                    _MileageCostRate_Rate = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// return First X Hours as a DateTime with year/month/day as 1900/1/1. Hours and mins in hh:mm
        /// </summary>
        public DateTime ChargeOutRate_FirstXAsHours
        {
            get
            {
                // Decimal hours become a 1900-01-01 time: 1.5 gives 01:30. 24 or more hours cannot
                // be represented by DateTime.
                int hour = Convert.ToInt32(Math.Floor(this.ChargeOutRate_FirstX));
                // Convert.ToInt32 rounds to the nearest minute: 0.33 hours gives 19.8, so 20
                // minutes.
                int min = Convert.ToInt32((this.ChargeOutRate_FirstX - hour) * 60);
                return new DateTime(1900, 1, 1, hour, min, 0);
            }
            set
            {
                // Back from hh:mm to decimal hours, e.g. 01:45 gives 1.75.
                this.ChargeOutRate_FirstX = value.Hour + value.Minute / 60m;
            }
        }
        /// <summary>
        /// return First X Hours as a DateTime with year/month/day as 1900/1/1. Hours and mins in hh:mm
        /// </summary>
        public DateTime CostRate_FirstXAsHours
        {
            // Same conversion as ChargeOutRate_FirstXAsHours: 2.25 gives 02:15.
            get
            {
                int hour = Convert.ToInt32(Math.Floor(this.CostRate_FirstX));
                int min = Convert.ToInt32((this.CostRate_FirstX - hour) * 60);
                return new DateTime(1900, 1, 1, hour, min, 0);
            }
            set
            {
                // Seconds are ignored, so 02:15 sets 2.25.
                this.CostRate_FirstX = value.Hour + value.Minute / 60m;
            }
        }
        /// <summary>
        /// return First X Hours as a DateTime with year/month/day as 1900/1/1. Hours and mins in hh:mm
        /// </summary>
        public DateTime TravelChargeOutRate_FirstXAsHours
        {
            // Reads through TravelChargeOutRate_FirstX, so with TravelAtWorkRates set it shows the
            // work value. The setter still writes the travel field.
            get
            {
                int hour = Convert.ToInt32(Math.Floor(this.TravelChargeOutRate_FirstX));
                int min = Convert.ToInt32((this.TravelChargeOutRate_FirstX - hour) * 60);
                return new DateTime(1900, 1, 1, hour, min, 0);
            }
            set
            {
                this.TravelChargeOutRate_FirstX = value.Hour + value.Minute / 60m;
            }
        }
        /// <summary>
        /// return First X Hours as a DateTime with year/month/day as 1900/1/1. Hours and mins in hh:mm
        /// </summary>
        public DateTime TravelCostRate_FirstXAsHours
        {
            // Follows TravelAtWorkRates in the same way through TravelCostRate_FirstX.
            get
            {
                int hour = Convert.ToInt32(Math.Floor(this.TravelCostRate_FirstX));
                int min = Convert.ToInt32((this.TravelCostRate_FirstX - hour) * 60);
                return new DateTime(1900, 1, 1, hour, min, 0);
            }
            set
            {
                this.TravelCostRate_FirstX = value.Hour + value.Minute / 60m;
            }
        }

        /// <summary>
        /// "&lt;not found&gt;" marks a missing job, unlike the empty string that JobNumber returns.
        /// </summary>
        [GarroraReportOptions(true, false, "Job No")]
        public string FullJobNumber
        {
            get
            {
                if (this.Job == null) return "<not found>";
                return this.Job.FullJobNumber;
            }
        }

        /// <summary>
        /// read only item - it's the job the item is on
        /// </summary>
        public TJob Job
        {
            get
            {
                if (!Job_CACHED)
                {
                    // A parent job is used directly so in-memory changes are seen. Otherwise the
                    // job is read by ID and becomes null if missing.
                    if (ParentObject != null && ParentObject is TJob)
                    {
                        _Job = (TJob)ParentObject;
                    }
                    else
                    if (JobID > 0)
                    {
                        try
                        {
                            // Read with Any_USE_WITH_CARE options. A missing record caches null,
                            // so the lookup is not repeated.
                            _Job = new TJob(JobID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            _Job = null;
                        }
                    }
                    else
                    {
                        _Job = null;
                    }
                    Job_CACHED = true;
                }
                return _Job;
            }
        }
        /// <summary>
        /// The first use triggers the linker lookup in InvoiceItems; later reads use the cached
        /// list.
        /// </summary>
        [GarroraReportOptions(true, false, "Item Invoiced")]
        public bool Invoiced
        {
            get { return this.InvoiceItems.Count > 0; }
        }
        /// <summary>
        /// Links in either direction count. Each linked object is cast to TInvoiceItem.
        /// </summary>
        public List<TInvoiceItem> InvoiceItems
        {
            get
            {
                if (!InvoiceItems_CACHED)
                {
                    _InvoiceItems = new List<TInvoiceItem>();

                    foreach (TBase invoiceItem in TLinker.GetListOfLinkedObjects(typeof(TInvoiceItem), TLinker.eLinkDirection.ANY, this))
                    {
                        _InvoiceItems.Add((TInvoiceItem)invoiceItem);
                    }
                    InvoiceItems_CACHED = true;
                }
                return _InvoiceItems;
            }
        }
        /// <summary>
        /// Null when there is no allocation, and an empty list when there are no returns.
        /// </summary>
        public List<TStockAllocation> Returns
        {
            get
            {
                if (this.ProductAllocation == null) return null;

                return this.ProductAllocation.StockAllocations.FindAll(o => o.Return);
            }
        }


        /// <summary>
        /// Distinct PO numbers across POItems in first-seen order, joined with ", ". A
        /// RecordNotFoundException while reading one purchase order skips only that item.
        /// </summary>
        [GarroraReportOptions(true, false, "Purchase Order Number")]
        public string FullPONumber
        {
            get
            {
                List<string> poNumbers = new List<string>();
                foreach (TPurchaseOrderItem item in POItems)
                {
                    try
                    {
                        if (item.PurchaseOrder != null && !poNumbers.Contains(item.PurchaseOrder.FullPONumber)) poNumbers.Add(item.PurchaseOrder.FullPONumber);
                    }
                    catch (RecordNotFoundException) { } // dont break for bad record
                }
                if (poNumbers.Count == 0) return "";
                if (poNumbers.Count == 1) return poNumbers[0];
                else
                {
                    string multiples = "";
                    foreach (string s in poNumbers)
                    {
                        if (multiples == "") multiples = s;
                        else
                            multiples += ", " + s;
                    }
                    return multiples;
                }
            }
        }

        /// <summary>
        /// Sum of the linked PO item quantities. A sum of 0, including the case of no PO items,
        /// gives null.
        /// </summary>
        public decimal? OrderedQty
        {
            get
            {
                decimal ret = 0;
                foreach (TPurchaseOrderItem poitem in POItems)
                {
                    ret += poitem.Quantity;
                }
                if (ret == 0) return null;
                return ret;
            }
        }
        /// <summary>
        /// Makes POItems rescan the links on its next read, for use after PO items are linked or
        /// unlinked.
        /// </summary>
        public void ClearPOItemsCACHEDFlag()
        {
            POItems_CACHED = false;
        }

        /// <summary>
        /// An item is kept only if its purchase order exists, is neither archived nor deleted, and
        /// appears in the job's PurchaseOrders, and if its ID is not already in the list. Any
        /// exception during the scan is swallowed. Whatever was added before it stays, and the list
        /// is still marked cached.
        /// </summary>
        public List<TPurchaseOrderItem> POItems
        {
            get
            {
                if (!POItems_CACHED)
                {
                    _POItems = new List<TPurchaseOrderItem>();
                    try
                    {
                        //get list of linked PO items but filter out any deleted ones
                        foreach (TBase poitem in TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, this))
                        {
                            if (poitem is TPurchaseOrderItem)
                            {
                                // item can't have been deleted but POrders.Exists is a shorthand way of filtering out deleted POs
                                if (((TPurchaseOrderItem)poitem).PurchaseOrder != null
                                    && ((TPurchaseOrderItem)poitem).PurchaseOrder.ArchivedOrDeleted == false
                                    && this.Job != null
                                    && (this.Job.PurchaseOrders.Exists(o => o.ID == ((TPurchaseOrderItem)poitem).PurchaseOrderID))
                                    // deal with dups
                                    && _POItems.Find(o => o.ID == ((TPurchaseOrderItem)poitem).ID) == null)
                                {
                                    _POItems.Add((TPurchaseOrderItem)poitem);
                                }
                            }
                        }
                    }
                    catch { }

                    POItems_CACHED = true;

                }
                return _POItems;
            }
        }

        /// <summary>
        /// Uses the job currency's display format. No job gives an empty string.
        /// </summary>
        public string POItemTotalFormatted
        {
            get
            {
                if (Job == null) return "";
                // work in job currency so the correct formatting is used
                string formatString = Job.Currency.DisplayFormat;
                return this.POItemsTotalInJobCurrency.ToString(formatString);
            }
        }
        public decimal POItemsTotalInJobCurrency
        {
            get
            {
                if (this.Job == null) return 0;
                decimal runTotalInJobCurrency = 0;

                decimal jobExchangeRate = Job.ExchangeRate;
                if (jobExchangeRate == 0) jobExchangeRate = 1;

                foreach (TPurchaseOrderItem poItem in POItems)
                {
                    // Each PO total is taken back to the base currency by its PO rate, then into
                    // the job currency. A PO total of 100 at rate 2 is 50 in base; at job rate 1.2
                    // that is 60. A job rate of 0 is treated as 1, and a PO with rate 0 adds
                    // nothing.
                    if (poItem.PurchaseOrder.ExchangeRate != 0) runTotalInJobCurrency += (poItem.TotalStored / poItem.PurchaseOrder.ExchangeRate) * jobExchangeRate;
                    else runTotalInJobCurrency += 0;
                }
                // Rounded once after summing, not per PO item. POItems holds only items whose
                // purchase order was non-null when the list was cached.
                runTotalInJobCurrency = Rounding.Round(runTotalInJobCurrency, 2);
                return runTotalInJobCurrency;
            }
        }
        /// <summary>
        /// The old item date is compared before the new one is stored, so the order of steps
        /// matters. Example: the old item date, outward date and return date all fall on one day,
        /// and the item date moves a day later; both travel dates move with it. A travel date
        /// already on another day stays. The travel dates are set through their setters, so they
        /// raise change events.
        /// </summary>
        [GarroraReportOptions(true, false, "Item Date")]
        [DataMember]
        [GarroraDemoDate]
        public DateTime ItemDate
        {
            get { return _ItemDate; }
            set
            {
                if (propertyChangeChecks(this, _ItemDate, value))
                {
                    // Year 1900 is the placeholder for an unset travel date.
                    bool updateTravelDateOutward = (_OutwardTravelDate.Date.Year == 1900 || _OutwardTravelDate.Date == this.ItemDate.Date);
                    bool updateTravelDateReturn = (_ReturnTravelDate.Date.Year == 1900 || _ReturnTravelDate.Date == this.ItemDate.Date);

                    _ItemDate = value;

                    if (updateTravelDateOutward)
                    {
                        this.OutwardTravelDate = this._ItemDate;
                    }

                    if (updateTravelDateReturn)
                    {
                        this.ReturnTravelDate = this._ItemDate;
                    }

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Uses the same measuring rule as the travel legs: 09:00 to 17:20 gives 8.33, and 22:00 to
        /// 02:00 gives 4. It writes the field directly, raising no event and not recalculating tax,
        /// so callers follow it with RecalcTax where needed.
        /// </summary>
        private void CalcHrsDuration()
        {
            decimal hrsDuration = 0;
            if (this.StartTime != null && this.EndTime != null)
            {
                if (this.StartTime.TimeOfDay <= this.EndTime.TimeOfDay)
                {
                    TimeSpan span = this.EndTime - this.StartTime;
                    hrsDuration = Convert.ToDecimal(span.Hours) + Math.Round(Convert.ToDecimal(span.Minutes) / 60, 2);
                }
                else
                {
                    TimeSpan span = this.StartTime.Date.AddDays(1).AddTicks(this.EndTime.TimeOfDay.Ticks) - this.StartTime;
                    hrsDuration = Convert.ToDecimal(span.Hours) + Math.Round(Convert.ToDecimal(span.Minutes) / 60, 2);
                }
            }
            _HoursDurationDecimal = hrsDuration;
        }
        /// <summary>
        /// Sets both times and the derived hours without change checks, events or tax
        /// recalculation.
        /// </summary>
        public void SetTimes(DateTime start, DateTime end)
        {
            this._StartTime = start;
            this._EndTime = end;

            CalcHrsDuration();
        }
        /// <summary>
        /// Null for non-time items, so the report cell is blank.
        /// </summary>
        [GarroraReportOptions(true, false, "Start Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        public DateTime? StartTime_Display
        {
            get
            {
                if (this.ItemType != eItemType.Time) return null;
                return StartTime;
            }
        }

        /// <summary>
        /// Order matters: the hours are recomputed from the new time before tax, because tax
        /// depends on Total, which uses the hours.
        /// </summary>
        [DataMember]
        public DateTime StartTime
        {
            get { return _StartTime; }
            set
            {
                if (propertyChangeChecks(this, _StartTime, value))
                {
                    // The current duration is read before the time changes.
                    _ = this.HoursDurationDecimal;

                    _StartTime = value;
                    CalcHrsDuration();
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns the full StartTime; the time-only formatting is left to the caller.
        /// </summary>
        public DateTime StartTime_TimeOnly // helper for word/excel
        { get { return this.StartTime; } }

        [GarroraReportOptions(true, false, "End Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        public DateTime? EndTime_Display
        {
            get
            {
                if (this.ItemType != eItemType.Time) return null;
                return EndTime;
            }
        }

        /// <summary>
        /// Same sequence as StartTime: store the value, recompute the hours, recalculate tax, then
        /// raise the change.
        /// </summary>
        [DataMember]
        public DateTime EndTime
        {
            get { return _EndTime; }
            set
            {
                if (propertyChangeChecks(this, _EndTime, value))
                {
                    _ = this.HoursDurationDecimal;

                    _EndTime = value;
                    CalcHrsDuration();
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }

        public DateTime EndTime_TimeOnly // helper for word/excel
        { get { return this.EndTime; } }


        /// <summary>
        /// Example: start 22:00 and end 02:00 on an item dated day D give 02:00 on D+1. An end of
        /// 17:00 gives 17:00 on D.
        /// </summary>
        public DateTime EndTime_ForTimeSheets
        {
            get
            {
                // An end time of day earlier than the start is placed on the day after ItemDate.
                if (this.EndTime.TimeOfDay < this.StartTime.TimeOfDay)
                {
                    return this.ItemDate.Date.AddDays(1).AddTicks(this.EndTime.TimeOfDay.Ticks);
                }
                else
                {
                    return this.ItemDate.Date.AddTicks(this.EndTime.TimeOfDay.Ticks);
                }
            }
        }

        /// <summary>
        /// ItemDate's date plus StartTime's time of day. The date stored in StartTime is ignored.
        /// </summary>
        public DateTime StartTime_ForTimeSheets
        {
            get
            {
                return this.ItemDate.Date.AddTicks(this.StartTime.TimeOfDay.Ticks);
            }
        }

        [DataMember]
        public int TaxCodeID
        {
            get { return _TaxCodeID; }
            set
            {
                if (propertyChangeChecks(this, _TaxCodeID, value))
                {
                    // The new code's rate is copied into TaxRate, which recalculates tax. If the
                    // code record is missing, the old rate stays.
                    bool changedValue = _TaxCodeID != value;
                    _TaxCodeID = value;

                    TaxCode_CACHED = false;
                    if (changedValue)
                    {
                        try { this.TaxRate = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE).TaxRate; }
                        catch (RecordNotFoundException) { }
                    }

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Reads even for ID 0, with Any_USE_WITH_CARE options. There is no handler, so an
        /// exception from the read reaches the caller. The result stays cached until TaxCodeID
        /// changes.
        /// </summary>
        public TTaxCode TaxCode
        {
            get
            {
                if (!TaxCode_CACHED)
                {
                    _TaxCode = new TTaxCode(TaxCodeID, eReadOptions.Any_USE_WITH_CARE);
                    TaxCode_CACHED = true;
                }
                return _TaxCode;
            }
        }
        /// <summary>
        /// A percentage: 20 means 20%. Setting it recalculates tax.
        /// </summary>
        [GarroraReportOptions(true, false, "Tax Rate")]
        [DataMember]
        public decimal TaxRate
        {
            get { return _TaxRate; }
            set
            {
                if (propertyChangeChecks(this, _TaxRate, value))
                {
                    _TaxRate = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Reading Total here can load the job, group and allocation. TaxAmount is set through its
        /// property, so a change event is raised when propertyChangeChecks accepts the value. The
        /// unrounded amount is written straight to its field.
        /// </summary>
        public void RecalcTax()
        {
            // Tax is kept to 6 places, and the stored amount is rounded from that to 2 places. A
            // total of 19.99 at 20% gives 3.998 unrounded and 4.00 rounded. Any setter that
            // changes Total must call this, or TaxAmount goes stale.
            this._TaxAmountNotRounded = Rounding.Round(this.Total * this.TaxRate / 100, 6);
            this.TaxAmount = Rounding.Round(this._TaxAmountNotRounded, 2);
        }
        /// <summary>
        /// Direct sets are accepted, but the next RecalcTax overwrites them.
        /// </summary>
        [GarroraReportOptions(true, false, "Tax Amount", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [DataMember]
        public decimal TaxAmount
        {
            get
            {
                return _TaxAmount;
            }
            set
            {
                if (propertyChangeChecks(this, _TaxAmount, value))
                {
                    _TaxAmount = value;
                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public decimal TaxAmountNotRounded
        {
            get
            {
                return _TaxAmountNotRounded;
            }
            set
            {
                if (propertyChangeChecks(this, _TaxAmountNotRounded, value))
                {
                    _TaxAmountNotRounded = value;
                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Uses the stored TaxAmount, which reflects Total only as of the last RecalcTax.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalGross
        {
            get { return this.Total + this.TaxAmount; }
        }

        /// <summary>
        /// Drops the cached contact and clears the flag, so Contact reads the new record.
        /// </summary>
        [DataMember]
        public int ContactID
        {
            get { return _ContactID; }
            set
            {
                if (propertyChangeChecks(this, _ContactID, value))
                {
                    _ContactID = value;
                    _Contact = null;
                    Contact_CACHED = false;

                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public int ContactCompanyID
        {
            get { return _ContactCompanyID; }
            set
            {
                if (propertyChangeChecks(this, _ContactCompanyID, value))
                {
                    _ContactCompanyID = value;
                    _ContactCompany = null;
                    ContactCompany_CACHED = false;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Shown as the engineer name. Empty when there is no contact.
        /// </summary>
        [GarroraReportOptions(true, false, "Engineer Name")]
        public string ContactName
        {
            get
            {
                if (this.Contact != null)
                {
                    return this.Contact.DisplayName;
                }
                return "";
            }
        }
        /// <summary>
        /// An ID of 0 or a missing record gives null, which stays cached until ContactID changes.
        /// </summary>
        public TContact Contact
        {
            get
            {
                if (!Contact_CACHED)
                {
                    _Contact = null;
                    if (ContactID > 0)
                        try
                        {
                            _Contact = new TContact(ContactID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }

                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }
        /// <summary>
        /// An ID of 0 gives null. Any other ID is read with Any_USE_WITH_CARE. There is no
        /// exception handler, so a failed read reaches the caller.
        /// </summary>
        public TCompany ContactCompany
        {
            get
            {
                if (!ContactCompany_CACHED)
                {
                    if (ContactCompanyID > 0)
                    {
                        _ContactCompany = (new TCompany(ContactCompanyID, eReadOptions.Any_USE_WITH_CARE));
                    }
                    else
                        _ContactCompany = null;

                    ContactCompany_CACHED = true;
                }
                return _ContactCompany;
            }
        }
        /// <summary>
        /// Decimal hours are split into whole hours and minutes: 2.5 gives 2:30. Convert.ToInt32
        /// rounds the minutes.
        /// </summary>
        public TimeSpan WorkDurationAtNormalRateHrs
        {
            get
            {
                // hrs & mins only
                int hrs = Convert.ToInt32(Math.Truncate(WorkDurationAtNormalRate));
                int min = Convert.ToInt32((WorkDurationAtNormalRate - hrs) * 60);
                return new TimeSpan(hrs, min, 0);
            }
        }
        /// <summary>
        /// Same split for the first-block hours: 0.75 gives 0:45.
        /// </summary>
        public TimeSpan WorkDurationAtFirstRateHrs
        {
            get
            {
                // hrs & mins only
                int hrs = Convert.ToInt32(Math.Truncate(WorkDurationAtFirstRate));
                int min = Convert.ToInt32((WorkDurationAtFirstRate - hrs) * 60);
                return new TimeSpan(hrs, min, 0);
            }
        }
        public decimal WorkDurationAtNormalRate
        {
            get
            {
                // Hours beyond the first-X block, never negative. 3.5 hours with X=1 gives 2.5.
                decimal normalRate = HoursDurationDecimal - this.ChargeOutRate_FirstX;
                if (normalRate < 0) normalRate = 0;
                return normalRate;
            }
        }
        /// <summary>
        /// Example: with X=1, 0.5 hours worked gives 0.5 and 3.5 hours gives 1.
        /// </summary>
        public decimal WorkDurationAtFirstRate
        {
            get
            {
                decimal firstRate = this.ChargeOutRate_FirstX;
                // Hours inside the first-X block, capped at the hours worked.
                if (HoursDurationDecimal < this.ChargeOutRate_FirstX) firstRate = HoursDurationDecimal;
                return firstRate;
            }
        }

        /// <summary>
        /// Cost-side counterpart of WorkDurationAtNormalRate, using CostRate_FirstX: 3.5 hours with
        /// X=2 gives 1.5.
        /// </summary>
        public decimal WorkCostDurationAtNormalRate
        {
            get
            {
                decimal normalRate = HoursDurationDecimal - this.CostRate_FirstX;
                if (normalRate < 0) normalRate = 0;
                return normalRate;
            }
        }
        [GarroraReportOptions(true, false, "Work Total")]
        public decimal WorkTotal
        {
            get
            {
                // The first X hours are billed as a block: FirstXRate covers all X hours, pro rata
                // when fewer hours are worked. With X=1, FirstXRate=60, Rate=40 and 3.5 hours the
                // total is 60 + 2.5*40 = 160; with 0.5 hours it is 30. X=0 skips the division.
                if (ChargeOutRate_FirstX == 0)  // no first week bonus, normal calc
                {
                    return Rounding.Round(ChargeOutRate_Rate * WorkDurationAtNormalRate);
                }
                /* else do first week calc */
                return Rounding.Round((ChargeOutRate_FirstXRate * WorkDurationAtFirstRate / ChargeOutRate_FirstX) + (ChargeOutRate_Rate * WorkDurationAtNormalRate));
            }

        }

        /// <summary>
        /// Hours inside the cost block, capped at the hours worked.
        /// </summary>
        public decimal WorkCostDurationAtFirstRate
        {
            get
            {
                decimal firstRate = this.CostRate_FirstX;
                if (HoursDurationDecimal < this.CostRate_FirstX) firstRate = HoursDurationDecimal;
                return firstRate;
            }
        }

        [GarroraReportOptions(true, false, "Work Total (cost)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal WorkCostTotal
        {
            get
            {
                // Same block rule as WorkTotal, using the cost-side X and rates.
                if (this.CostRate_FirstX == 0)  // no first week bonus, normal calc
                {
                    return Rounding.Round(this.CostRate_Rate * this.WorkCostDurationAtNormalRate);
                }
                /* else do first week calc */
                return Rounding.Round((this.CostRate_FirstXRate * this.WorkCostDurationAtFirstRate / this.CostRate_FirstX) + (this.CostRate_Rate * this.WorkCostDurationAtNormalRate));
            }
        }

        /// <summary>
        /// Serialised as TravelTime, which is the column name. Direct sets recalculate tax.
        /// Changing any of the four travel times overwrites this value.
        /// </summary>
        [GarroraReportOptions(true, false, "Travel Time")]
        [DataMember(Name = "TravelTime")]
        public decimal TravelTimeDecimal
        {
            get { return _TravelTime; }
            set
            {
                if (propertyChangeChecks(this, _TravelTime, value))
                {
                    _TravelTime = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Built from _TravelTime directly, so it shows the stored hours rather than recomputing
        /// them from the legs. Zero gives the default DateTime, and 0.5 gives 00:30 on that date.
        /// </summary>
        public DateTime TravelTimeDateTime
        {
            get
            {
                DateTime result = new DateTime();

                // Decimal travel hours become a time on DateTime's minimum date. 2.25 gives 02:15.
                int timeHours = Convert.ToInt32(Math.Floor(_TravelTime));
                int timeMins = Convert.ToInt32((_TravelTime - timeHours) * 60);

                if (timeHours > 0) result = result.AddHours(timeHours);
                if (timeMins > 0) result = result.AddMinutes(timeMins);

                return result;
            }
            set
            {
                this.propertyChangeChecks(this);
                // Hours and minutes from the picker become decimal hours, rounded by
                // Rounding.Round, and tax is recalculated.
                _TravelTime = Rounding.Round(value.Hour + (Convert.ToDecimal(value.Minute) / 60));
                RecalcTax();

                afterPropertyChanged();
            }
        }
        /// <summary>
        /// Miles travelled. Tax is recalculated because MileageTotal is part of Total for time
        /// items.
        /// </summary>
        [DataMember]
        public decimal Mileage
        {
            // Same derivation as in ChargeOutRate_Rate, so changing either rate keeps markup in
            // step.
            get { return _Mileage; }
            set
            {
                if (propertyChangeChecks(this, _Mileage, value))
                {
                    _Mileage = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Miles inside the first block, capped at the miles driven: X=10 with 6 miles gives 6.
        /// </summary>
        public decimal MilesAtFirstRate
        {
            get
            {
                decimal firstRateMiles = this.MileageChargeOutRate_FirstX;
                if (this.Mileage < this.MileageChargeOutRate_FirstX) firstRateMiles = this.Mileage;
                return firstRateMiles;
            }
        }
        /// <summary>
        /// Miles beyond the block, never negative: X=10 with 30 miles gives 20.
        /// </summary>
        public decimal MilesAtNormalRate
        {
            get
            {
                decimal normalRate = Mileage - this.MileageChargeOutRate_FirstX;
                if (normalRate < 0) normalRate = 0;
                return normalRate;
            }
        }
        [GarroraReportOptions(true, false, "Mileage Total")]
        public decimal MileageTotal
        {
            get
            {
                // Same block rule, per mile. With X=10, FirstXRate=5, Rate=0.45 and 30 miles the
                // total is 5 + 20*0.45 = 14.00.
                if (MileageChargeOutRate_FirstX == 0)  // no first mileage, normal calc
                {
                    return Rounding.Round(MileageChargeOutRate_Rate * MilesAtNormalRate);
                }
                /* else do first mileage calc */
                return Rounding.Round((MileageChargeOutRate_FirstXRate * MilesAtFirstRate / MileageChargeOutRate_FirstX) + (MileageChargeOutRate_Rate * MilesAtNormalRate));
            }
        }

        /// <summary>
        /// Cost-side counterparts of the mileage splits, using the mileage cost rates.
        /// </summary>
        public decimal MilesCostAtFirstRate
        {
            get
            {
                decimal firstRateMiles = this.MileageCostRate_FirstX;
                if (this.Mileage < this.MileageCostRate_FirstX) firstRateMiles = this.Mileage;
                return firstRateMiles;
            }
        }
        public decimal MilesCostAtNormalRate
        {
            get
            {
                decimal normalRate = Mileage - this.MileageCostRate_FirstX;
                if (normalRate < 0) normalRate = 0;
                return normalRate;
            }
        }

        /// <summary>
        /// Same block rule as MileageTotal, using the cost-side rates. An X of 0 skips the
        /// division.
        /// </summary>
        [GarroraReportOptions(true, false, "Mileage Total (cost)")]
        public decimal MileageCostTotal
        {
            get
            {
                if (this.MileageCostRate_FirstX == 0)  // no first mileage, normal calc
                {
                    return Rounding.Round(this.MileageCostRate_Rate * this.MilesCostAtNormalRate);
                }
                /* else do first mileage calc */
                return Rounding.Round((this.MileageCostRate_FirstXRate * this.MilesCostAtFirstRate / this.MileageCostRate_FirstX) + (this.MileageCostRate_Rate * this.MilesCostAtNormalRate));
            }
        }
        /// <summary>
        /// Travel hours beyond the travel block, never negative. It reads the getter, so
        /// TravelAtWorkRates swaps in the work FirstX.
        /// </summary>
        public decimal TravelDurationAtNormalRate
        {
            get
            {
                decimal normalRate = TravelTimeDecimal - this.TravelChargeOutRate_FirstX;
                if (normalRate < 0) normalRate = 0;
                return normalRate;
            }
        }
        /// <summary>
        /// Travel hours inside the block, capped at the travel time.
        /// </summary>
        public decimal TravelDurationAtFirstRate
        {
            get
            {
                decimal firstRate = this.TravelChargeOutRate_FirstX;
                if (TravelTimeDecimal < this.TravelChargeOutRate_FirstX) firstRate = TravelTimeDecimal;
                return firstRate;
            }
        }
        /// <summary>
        /// Hours and minutes of the travel durations, with minutes rounded by Convert.ToInt32: 1.25
        /// gives 1:15.
        /// </summary>
        public TimeSpan TravelDurationAtNormalRateHrs
        {
            get
            {
                // hrs & mins only
                int hrs = Convert.ToInt32(Math.Truncate(TravelDurationAtNormalRate));
                int min = Convert.ToInt32((TravelDurationAtNormalRate - hrs) * 60);
                return new TimeSpan(hrs, min, 0);
            }
        }
        public TimeSpan TravelDurationAtFirstRateHrs
        {
            get
            {
                // hrs & mins only
                int hrs = Convert.ToInt32(Math.Truncate(TravelDurationAtFirstRate));
                int min = Convert.ToInt32((TravelDurationAtFirstRate - hrs) * 60);
                return new TimeSpan(hrs, min, 0);
            }
        }
        /// <summary>
        /// Cost-side travel durations. They use TravelCostRate_FirstX and so also follow
        /// TravelAtWorkRates.
        /// </summary>
        public decimal TravelCostDurationAtNormalRate
        {
            get
            {
                decimal normalRate = TravelTimeDecimal - this.TravelCostRate_FirstX;
                if (normalRate < 0) normalRate = 0;
                return normalRate;
            }
        }
        public decimal TravelCostDurationAtFirstRate
        {
            get
            {
                decimal firstRate = this.TravelCostRate_FirstX;
                if (TravelTimeDecimal < this.TravelCostRate_FirstX) firstRate = TravelTimeDecimal;
                return firstRate;
            }
        }
        [GarroraReportOptions(true, false, "Travel Total")]
        public decimal TravelTotal
        {
            get
            {
                // Travel uses the same block rule. When TravelAtWorkRates is set, the travel
                // getters return the work rates, so travel is priced like work.
                if (this.TravelChargeOutRate_FirstX == 0) // no first week bonus, normal calc
                {
                    return Rounding.Round(this.TravelChargeOutRate_Rate * this.TravelDurationAtNormalRate);
                }
                /* else do first week calc */
                return Rounding.Round((this.TravelChargeOutRate_FirstXRate * this.TravelDurationAtFirstRate / this.TravelChargeOutRate_FirstX) + (this.TravelChargeOutRate_Rate * this.TravelDurationAtNormalRate));
            }
        }
        /// <summary>
        /// Block rule with the travel cost rates. An X of 0 skips the division.
        /// </summary>
        [GarroraReportOptions(true, false, "Travel Total (cost)")]
        public decimal TravelCostTotal
        {
            get
            {
                if (this.TravelCostRate_FirstX == 0) // no first week bonus, normal calc
                {
                    return Rounding.Round(this.TravelCostRate_Rate * this.TravelCostDurationAtNormalRate);
                }
                /* else do first week calc */
                return Rounding.Round((this.TravelCostRate_FirstXRate * this.TravelCostDurationAtFirstRate / this.TravelCostRate_FirstX) + (this.TravelCostRate_Rate * this.TravelCostDurationAtNormalRate));
            }
        }
        /// <summary>
        /// Cost fields leave tax alone, because tax is taken from Total.
        /// </summary>
        [GarroraReportOptions(true, false, "Cost Each")]
        [DataMember]
        public decimal CostEach
        {
            get { return _CostEach; }
            set
            {
                if (propertyChangeChecks(this, _CostEach, value))
                {
                    _CostEach = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Stored, serialised and reported. The cost calculations here use CostEach and the rate
        /// sets instead.
        /// </summary>
        [GarroraReportOptions(true, false, "Cost Rate")]
        [DataMember]
        public decimal CostRate
        {
            get { return _CostRate; }
            set
            {
                if (propertyChangeChecks(this, _CostRate, value))
                {
                    _CostRate = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Serialised as QuantityDispatched, which is the column name. The value lives in one of
        /// two places depending on the item: the stored field, or the dispatched quantities of the
        /// stock allocations.
        /// </summary>
        [DataMember(Name = "QuantityDispatched")]
        public decimal DispatchedStockQty
        {
            get
            {
                // The same test as in the setter decides whether the figure is stored or summed
                // from batches.
                if (this.ProductAllocation == null || this.ProductAllocation.Product == null || this.ProductAllocation.Product.ProductType != TProduct.eProductType.Stock || (this.V3ID > 0 && !this.ProductAllocation.ControlsStock))
                {
                    return this._QuantityDispatched;
                }
                // Now we know this is a product allocation with a stocked product
                // QuantityDispatched = sum of allocation line dispatched qty
                if (this.ProductAllocation != null && this.ProductAllocation.Product != null && this.ProductAllocation.Product.ProductType == TProduct.eProductType.Stock)
                {
                    // For stock products the stored field is ignored and the result is the sum
                    // over the batch lines: lines with 2 and 1 dispatched give 3.
                    decimal result = 0;
                    foreach (BatchDispatchedQty dq in this.BatchSummary)
                    {
                        result += dq.DispatchedQty;
                    }
                    // Travel time is the sum of the outward and return legs. It goes through the
                    // TravelTimeDecimal setter, so tax is recalculated and the change is recorded.
                    return result;
                }
                // else just return the exist value 
                return _QuantityDispatched;
            }
            // Non-stock path: a value above Quantity is capped, so Quantity 5 and a set of 7 store
            // 5.
            set
            {
                // V3ID = when item is imported from v3 free text item is still allocation (just with none allocated)
                if (this.ProductAllocation == null || this.ProductAllocation.Product == null || this.ProductAllocation.Product.ProductType != TProduct.eProductType.Stock || (this.V3ID > 0 && !this.ProductAllocation.ControlsStock))
                {
                    if (propertyChangeChecks(this, _QuantityDispatched, value))
                    {
                        if (value > this.Quantity) value = this.Quantity;
                        _QuantityDispatched = value;

                        afterPropertyChanged();
                    }
                    return;
                }
                // Writes the backing fields directly, so there are no change checks or privilege
                // checks, TravelTimeDecimal is not recalculated and no property change is raised.
                if (this.propertyChangeChecks(this, this.DispatchedStockQty, value))
                {
                    // drv qty items on stock items (where quantity is uninon of the allocations)
                    // need to change, but on non-stocked items it's the change in quantity field (eg free text, no allocation)
                    decimal oldValue = this.DispatchedStockQty;
                    // The delta is signed here and made positive in the decrease branch.
                    decimal delta = value - oldValue; // always sort out up or down
                    // If the batches cannot absorb the whole change, the loops end with part of it
                    // unplaced and the new sum falls short of value. No exception is raised.
                    decimal changedTotal = 0;

                    // Increases fill batch lines from the first onward up to each line's quantity;
                    // decreases empty them from the last back. Batches 5 and 3 with 2 and 0
                    // dispatched, raised by 4, become 5 and 1. Each assignment fires
                    // DispatchedQtyChanged, which pushes the change into the stock allocations.
                    if (delta > 0)
                    {
                        // BatchSummary is rebuilt at each access, so each index reads lines that
                        // already include the changes pushed through DispatchedQtyChanged.
                        for (int idx = 0; idx < this.BatchSummary.Count; idx++)
                        {
                            BatchDispatchedQty dq = this.BatchSummary[idx];
                            if (dq.DispatchedQty < dq.Qty)
                            {
                                decimal addToThisOne;
                                // start off at the qty a the first param
                                if ((dq.Qty - dq.DispatchedQty) < (delta - changedTotal))
                                {
                                    addToThisOne = (dq.Qty - dq.DispatchedQty);
                                }
                                else
                                {
                                    addToThisOne = (delta - changedTotal);
                                }
                                dq.DispatchedQty = dq.DispatchedQty + (addToThisOne);
                                changedTotal = changedTotal + addToThisOne;
                            }
                            if ((delta - changedTotal) <= 0) break;
                        }
                    }
                    else
                    {
                        // Decrease example: batches of 5 and 3 with 5 and 1 dispatched, lowered by
                        // 2, take 1 from the last line and then 1 from the first, ending at 4 and
                        // 0.
                        delta = delta * -1;
                        for (int idx = this.BatchSummary.Count - 1; idx >= 0; idx--)
                        {
                            BatchDispatchedQty dq = this.BatchSummary[idx];
                            if (dq.DispatchedQty > 0)
                            {
                                decimal takeFromThisOne;
                                // start off at the qty a the first param
                                if (dq.DispatchedQty < (delta - changedTotal))
                                {
                                    takeFromThisOne = dq.DispatchedQty;
                                }
                                else
                                {
                                    takeFromThisOne = (delta - changedTotal);
                                }
                                dq.DispatchedQty = dq.DispatchedQty - (takeFromThisOne);
                                changedTotal = changedTotal + takeFromThisOne;
                            }
                            if ((delta - changedTotal) <= 0) break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unit of sale field to allow divisor for materials.
        /// </summary>
        [GarroraReportOptions(true, false, "Unit of sale")]
        [DataMember]
        public int UnitOfSale
        {
            // A stored value of 0 or less reads as 1.
            get
            {
                if (_UnitOfSale <= 0)
                { return 1; }

                return _UnitOfSale;
            }
            set
            {
                // Zero or negative units of sale are stored as 1, so the material divisor is never
                // zero.
                if (value <= 0)
                {
                    value = 1;
                }
                if (propertyChangeChecks(this, _UnitOfSale, value))
                {
                    _UnitOfSale = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }

        #region IHasLinks Members

        /// <summary>
        /// Runs a fresh linker query on each read; nothing is cached.
        /// </summary>
        public List<TBase> Links
        {
            // Writes the field directly, so no change event is raised and tax is not recalculated
            // here. Callers that need either must do it themselves.
            get
            {
                return TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.ANY);
            }
        }
        #endregion

        /// <summary>
        /// 0 when there is no allocation.
        /// </summary>
        public decimal ReturnedQty
        {
            get
            {
                decimal total = 0;
                if (ProductAllocation != null)
                {
                    foreach (TStockAllocation sa in ProductAllocation.StockAllocations.FindAll(o => o.Return))
                    {
                        // Return allocations are summed with the sign flipped, so returns stored
                        // as negative quantities give a positive total.
                        total -= sa.Quantity;
                    }
                }

                return total;
            }
        }

        /// <summary>
        /// Free-text items keep their own quantity. Allocated items read and write the allocation's
        /// quantity.
        /// </summary>
        [GarroraReportOptions(true, false, "Quantity")]
        [DataMember]
        public decimal Quantity
        {
            get
            {
                if (ProductAllocation == null) return _Quantity;
                else return ProductAllocation.Quantity;
            }
            set
            {
                // free text items can set their own value
                if (ProductAllocation == null)
                {
                    if (propertyChangeChecks(this, _Quantity, value))
                    {
                        _Quantity = value;
                        RecalcTax();

                        afterPropertyChanged();
                    }
                    return;
                }
                // if we are here, the item is allocatable

                if (this.DispatchedStockQty > value) value = this.DispatchedStockQty;

                // The quantity cannot go below what is already dispatched: 3 dispatched and a set
                // of 2 give 3. No afterPropertyChanged runs on this item in this branch.
                ProductAllocation.Quantity = value;
                RecalcTax(); // make sure recalcs when quantity changes
            }
        }
        /// <summary>
        /// Setting the price recalculates tax, since Total for material and misc items is built
        /// from it.
        /// </summary>
        [Garrora.Remote.RemoteFieldListDefinition(
            "Price",
            "",
            Garrora.Remote.RemoteFieldListSpecialDataType.NONE,
            -1,
            false,
            true,
            new Core.eMinorFlavour[] { Core.eMinorFlavour.Garrora },
            new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice },
            false)]
        [GarroraReportOptions(true, false, "Price")]
        [DataMember]
        public decimal Price
        {
            get { return _Price; }
            set
            {
                if (propertyChangeChecks(this, _Price, value))
                {
                    _Price = value;
                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }
        [Garrora.Remote.RemoteFieldListDefinition(
            "Discount Amount",
            "",
            Garrora.Remote.RemoteFieldListSpecialDataType.NONE,
            -1, 
            false,
            false,
            null,
            new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice },
            false)]
        [GarroraReportOptions(true, false, "Discount Amount")]
        public decimal DiscountAmount
        {
            get
            {
                if (Markup < 0)
                {
                    // A negative markup is a discount. Price 50 with markup -10 gives 5.
                    return Rounding.Round(Price * -1 * Markup / 100);
                }

                return 0;
            }
        }

        /// <summary>
        /// A per-unit amount: price 50 and markup 20 give 10. A markup of 0 or less gives 0.
        /// Quantity is not applied.
        /// </summary>
        [Garrora.Remote.RemoteFieldListDefinition(
            "Markup Amount",
            "",
            Garrora.Remote.RemoteFieldListSpecialDataType.NONE,
            -1,
            false,
            false,
            null,
            new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice },
            false)]
        [GarroraReportOptions(true, false, "Markup Amount")]
        public decimal MarkupAmount
        {
            get
            {
                if (Markup > 0)
                {
                    return Rounding.Round(Price * Markup / 100);
                }

                return 0;
            }
        }



        /// <summary>
        /// For material items markup feeds Total; misc Total ignores it. For time items it also
        /// sets the charge-out rate.
        /// </summary>
        [Garrora.Remote.RemoteFieldListDefinition(
            "Markup", 
            "", 
            Garrora.Remote.RemoteFieldListSpecialDataType.NONE, 
            -1,
            false,
            true,
            new Core.eMinorFlavour[] { Core.eMinorFlavour.Garrora },
            new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice },
            false)]
        [DataMember]
        public decimal Markup
        {
            get { return _Markup; }
            set
            {
                if (propertyChangeChecks(this, _Markup, value))
                {
                    _Markup = value;

                    // For time items the charge-out rate follows from the markup, rounded to 2
                    // places. Cost rate 40 with markup 25 gives 50.00. The field is written
                    // directly, so the ChargeOutRate_Rate setter does not derive the markup back
                    // again.
                    if ((this.ItemType == eItemType.Time))
                    {
                        //Charge Out Rate is calculated from Cost rate as part of our new purchasing markup handling. This must be two decimal places.
                        this._ChargeOutRate_Rate = Rounding.Round(this.CostRate_Rate + this.CostRate_Rate * this.Markup / 100, 2);
                    }

                    RecalcTax();

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Display text. Unknown and any other value read as "No Type".
        /// </summary>
        [GarroraReportOptions(true, false, "Item Type")]
        public string ItemTypeString
        {
            get
            {
                switch (ItemType)
                {
                    case eItemType.Material: return "Material";
                    case eItemType.Misc: return "Misc";
                    case eItemType.Time: return "Time";
                    default: return "No Type";
                }
            }
        }

        /// <summary>
        /// UpdateSpecific saves it as the text TIME, MISC, MATERIAL or UNKNOWN.
        /// </summary>
        [DataMember]
        public eItemType ItemType
        {
            get { return _ItemType; }
            set
            {
                if (propertyChangeChecks(this, _ItemType, value))
                {
                    _ItemType = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Use SetItemOrder to reorder without marking the item as changed.
        /// </summary>
        [DataMember]
        public decimal ItemOrder
        {
            get { return _ItemOrder; }
            set
            {
                if (propertyChangeChecks(this, _ItemOrder, value))
                {
                    _ItemOrder = value;

                    afterPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Don't use this - use ItemOrder = XXX unless you need to set orders without triggering modified
        /// </summary>
        /// <param name="value"></param>
        public void SetItemOrder(decimal value)
        {
            _ItemOrder = value;
        }

        #region IItemGrouping Members
        [GarroraReportOptions(true, false, "Group")]
        public string ItemGroupName
        {
            get
            {
                if (ItemGroup == null) return "";
                return ItemGroup.Description;
            }
        }
        /// <summary>
        /// Null when there is no group, so callers can tell an ungrouped item from a group
        /// quantity.
        /// </summary>
        public decimal? ItemGroupQty
        {
            get
            {
                if (ItemGroup == null)
                {
                    return null;
                }
                return ItemGroup.Qty;
            }
        }
        /// <summary>
        /// 0 when there is no group, so ungrouped items sort by ItemOrder alone in
        /// GroupAndItemOrder.
        /// </summary>
        public decimal ItemGroupOrder
        {
            get
            {
                if (ItemGroup == null)
                {
                    return 0;
                }
                return ItemGroup.Order;
            }
        }
        public decimal GroupAndItemOrder
        {
            get
            {
                // Group order dominates the sort key. Group 2 with item order 5 gives 20005, which
                // assumes item orders stay below 10000.
                return ItemGroupOrder * 10000 + ItemOrder;
            }
        }


        #endregion

        [DataMember]
        public int JobID
        {
            get { return _JobID; }
            set
            {
                if (propertyChangeChecks(this, _JobID, value))
                {
                    _JobID = value;

                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Alias of JobID, set through its property, so sets go through the same change checks.
        /// </summary>
        public int ParentID
        {
            get
            {
                return this.JobID;
            }
            set
            {
                this.JobID = value;
            }
        }

        /// <summary>
        /// Time items report the hourly charge-out rate; other types report the marked-up unit
        /// price.
        /// </summary>
        public decimal SellEachPrice_Or_ChargeoutRate
        {
            get
            {
                if (this.ItemType == eItemType.Time) return this.ChargeOutRate_Rate;
                else return this.SellEachPrice;
            }
        }

        /// <summary>
        /// Not rounded: price 40 with markup 25 gives 50, and price 9.99 with markup 10 gives
        /// 10.989.
        /// </summary>
        [GarroraReportOptions(true, false, "Sell Price (each)")]
        public decimal SellEachPrice
        {
            get
            {
                return this.Price + this.Price * this.Markup / 100;
            }
        }
        /// <summary>
        /// Empty string when the job or its currency is missing.
        /// </summary>
        public string SellEachPriceFormatted
        {
            get { if (Job != null && Job.Currency != null) return this.SellEachPrice.ToString(Job.Currency.DisplayFormat); return ""; }
        }
        public string AllocationLocationInfo
        {
            get
            {
                List<TProductLocation> allocatedLocations = new List<TProductLocation>();

                foreach (BatchDispatchedQty bdq in this.BatchSummary)
                {
                    // Locations are compared by ID, so two line objects for one location count
                    // once.
                    if (bdq.ProductLocation != null && allocatedLocations.Find(delegate (TProductLocation o) { return o.ID == bdq.ProductLocation.ID; }) == null) allocatedLocations.Add(bdq.ProductLocation);
                }

                if (allocatedLocations.Count == 0) return "";
                if (allocatedLocations.Count == 1) return allocatedLocations[0].Description;
                // More than one location shows only a count, e.g. "(x3)".
                return "(x" + allocatedLocations.Count.ToString() + ")";
            }
        }

        public List<BatchDispatchedQty> BatchSummary
        {
            get
            {
                // A new list is built on every call, merging all stock allocations for this
                // product by batch location link and dropping lines with zero quantity. Edits to
                // the returned objects persist only through the DispatchedQtyChanged callback
                // attached below.
                List<BatchDispatchedQty> bdqs = new List<BatchDispatchedQty>();

                if (StockAllocations != null)
                {
                    // Only allocations whose batch link belongs to this product are merged. Two
                    // allocations on one link, with quantities 3 and 2 and with 1 and 0
                    // dispatched, become one line of 5 with 1 dispatched.
                    foreach (TStockAllocation sa in this.StockAllocations.FindAll(o => o.BatchLocationLink.ProductID == this.ProductID))
                    {
                        BatchDispatchedQty bdq = bdqs.Find(o => o.BatchLocationLink.ID == sa.BatchLocationLink.ID);
                        if (bdq == null)
                        {
                            bdq = new BatchDispatchedQty(sa.BatchLocationLink, sa.NewDispatchedQuantity, sa.Quantity);
                            bdqs.Add(bdq);
                        }
                        else
                        {
                            bdq.Qty = bdq.Qty + sa.Quantity;
                            bdq.DispatchedQty = bdq.DispatchedQty + sa.NewDispatchedQuantity;
                        }
                    }
                }

                // Batch lines with zero quantity are dropped, so they cannot take dispatches.
                bdqs.RemoveAll(o => o.Qty == 0);

                foreach (BatchDispatchedQty bdq in bdqs)
                {
                    // The callback is attached only after merging, so the merge's own
                    // DispatchedQty updates push nothing back into the allocations.
                    bdq.OnDispatchedQtyChanged = new BatchDispatchedQty.BatchDispatchedQtyChangedDelegate(DispatchedQtyChanged);
                    bdq.EnforceLimits = true;
                }

                return bdqs;
            }
        }

        private void DispatchedQtyChanged(BatchDispatchedQty sender, decimal oldValue)
        {
            // The delta is kept positive and the direction is held in increase. Only allocations
            // on the sender's batch location link are adjusted, in list order, until the delta is
            // used up.
            bool increase = sender.DispatchedQty > oldValue;
            decimal delta = sender.DispatchedQty - oldValue;
            if (!increase) delta = delta * -1;

            decimal changedSoFar = 0;

            // dispatched qty has changed in some way. Must adjust underlying allocations taking into account 
            // BatchDispatchedQty is only ever created by BatchSummary
            // sender.BatchLocationLink.ID == StockAllocations.BatchLocationLinkID
            foreach (TStockAllocation sa in this.StockAllocations)
            {
                if (sa.BatchLocationLinkID == sender.BatchLocationLink.ID)
                {
                    // Increase example on one link: allocations of 3 (3 dispatched) and 2 (0
                    // dispatched), raised by 1. The first is full and skipped, and the second goes
                    // to 1.
                    if (increase)
                    {
                        if (sa.NewDispatchedQuantity < sa.Quantity)
                        {
                            decimal canTakeFromThisAllocation = sa.Quantity - sa.NewDispatchedQuantity;
                            if ((delta - changedSoFar) < canTakeFromThisAllocation)
                            {
                                sa.NewDispatchedQuantity = sa.NewDispatchedQuantity + (delta - changedSoFar);
                                changedSoFar = changedSoFar + (delta - changedSoFar);
                            }
                            else
                            {
                                sa.NewDispatchedQuantity = sa.NewDispatchedQuantity + canTakeFromThisAllocation;
                                changedSoFar = changedSoFar + canTakeFromThisAllocation;
                            }
                        }
                        if ((delta - changedSoFar) <= 0) break;
                    }
                    else // assumed it must be <0 as it won't pass through this event if the ==0
                    {
                        // Decreases also run front to back in list order. Allocations with 3 and 1
                        // dispatched, lowered by 2, leave the first at 1 and the second untouched.
                        if (sa.NewDispatchedQuantity > 0)
                        {
                            if (sa.NewDispatchedQuantity > (delta - changedSoFar))
                            {
                                sa.NewDispatchedQuantity = sa.NewDispatchedQuantity - (delta - changedSoFar);
                                changedSoFar = changedSoFar + (delta - changedSoFar);
                            }
                            else
                            {
                                changedSoFar = changedSoFar + sa.NewDispatchedQuantity;
                                sa.NewDispatchedQuantity = 0;
                            }
                        }
                        if ((delta - changedSoFar) <= 0) break;

                    }

                }
            }
            // Raised so listeners refresh dispatched quantity after a batch-driven change, which
            // does not pass through a property setter.
            this.firePropertyChangeEvent(this, new TPropertyDescriptor("__DISPATCHEDQTYFROMBATCH"));
        }



        /// <summary>
        /// Null when there is no allocation. BatchSummary filters this list by ProductID.
        /// </summary>
        public List<TStockAllocation> StockAllocations
        {
            get
            {
                if (ProductAllocation == null) return null;
                return this.ProductAllocation.StockAllocations;
            }
        }

        /// <summary>
        /// Null when there is no allocation.
        /// </summary>
        public List<TStockAllocation> StockAllocationsONLY_THIS_PRODUCTID
        {
            get
            {
                if (ProductAllocation == null) return null;
                return this.ProductAllocation.StockAllocationsONLY_THIS_PRODUCTID;
            }
        }

        public decimal AllocatedQuantity
        {
            get
            {
                if (ProductAllocation == null) return 0;
                return ProductAllocation.AllocatedQuantity;
            }
        }

        /// <summary>
        /// Resolved once on first read and never reset.
        /// </summary>
        public override TBase Root
        {
            get
            {
                if (_Root == null)
                {
                    _Root = this.FindRoot(typeof(TJob));
                }
                return _Root;
            }
        }
        /// <summary>
        /// Only non-draft items under a TJob parent are checked. A normal job needs CanEditJobs,
        /// and a template needs CanEditJobTemplates. A job that was complete at load also needs
        /// CanEditCompletedJobsheets, so a completed normal job needs both CanEditJobs and
        /// CanEditCompletedJobsheets.
        /// </summary>
        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                // Don't allow changes if the Job Template privs are missing.
                if (!this.IsDraft && this.ParentObject is TJob && !((TJob)ParentObject).IsTemplate && !this.HasPrivs(TConst.ePriv.CanEditJobs))
                {
                    throw new NoRights("Cannot edit Jobs, you do not have the correct privileges");
                }

                if (!this.IsDraft && this.ParentObject is TJob && ((TJob)ParentObject).IsTemplate && !this.HasPrivs(TConst.ePriv.CanEditJobTemplates))
                {
                    throw new NoRights("Cannot edit Job Templates, you do not have the correct privileges");
                }

                if (!this.IsDraft && this.ParentObject is TJob && ((TJob)ParentObject).WasCompleteAtLoad && !this.HasPrivs(TConst.ePriv.CanEditCompletedJobsheets))
                {
                    throw new NoRights("Cannot edit completed jobs, you do not have the correct privileges");
                }

                return true;
            }
            catch (NoRights ex)
            {
                // The handler runs and false is returned, so the caller rejects the change instead
                // of seeing the exception.
                HandlePrivilgeError(ex);
                return false;
            }
        }

        /// <summary>
        /// don't use as a constructor - it's just so you can call this instead after making a new one which uses previous time add tax etc
        /// </summary>
        private void SetDefaultValues()
        {
            // Quantity is set on the field, CostFromPOItems through its setter, and the times on
            // their fields. The hours are then computed from the default times, and tax from the
            // resulting Total.
            _Quantity = 1;
            CostFromPOItems = Settings.Purchasing.UsePOCost;

            _EndTime = Settings.WorkHours.DefaultEndTime;
            _StartTime = Settings.WorkHours.DefaultStartTime;

            CalcHrsDuration();

            RecalcTax();
        }

        /// <summary>
        /// While _addDefaultValues is false, the Add overrides skip SetDefaultValues. The finally
        /// block restores the flag even when the add throws, so later adds get defaults again.
        /// After the add, hours and tax are recomputed from the values already set.
        /// </summary>
        public void AddWithoutDefaults()
        {
            _addDefaultValues = false;
            try
            {
                base.Add();

                // in case set hrs is required but only happens on setting start or end
                this.CalcHrsDuration();
                this.RecalcTax();
            }
            finally
            {
                _addDefaultValues = true;
            }
        }

        /// <summary>
        /// Same suppression as AddWithoutDefaults, but hours and tax are not recomputed, so the
        /// values already on the item are saved as given.
        /// </summary>
        public void AddForRemote()
        {
            _addDefaultValues = false;
            try
            {
                base.Add();
            }
            finally
            {
                _addDefaultValues = true;
            }
        }

        /// <summary>
        /// Defaults are applied before the base add, only when IsSkynet is false and defaults are
        /// not suppressed.
        /// </summary>
        public override void Add()
        {
            //Don't do this on the Skynet side of things
            if (!this.IsSkynet && _addDefaultValues)
            {
                SetDefaultValues();
            }
            base.Add();
        }
        public override void Add(bool CreateDraft)
        {
            //Don't do this on the Skynet side of things
            if (!this.IsSkynet && _addDefaultValues)
            {
                SetDefaultValues();
            }
            base.Add(CreateDraft);
        }

        #region IHasProduct Members

        /// <summary>
        /// Stores the ID. ProductAllocation reads it only while ProductAllocation_CACHED is false.
        /// </summary>
        [DataMember]
        public int ProductAllocationID
        {
            get { return _ProductAllocationID; }
            set
            {
                if (propertyChangeChecks(this, _ProductAllocationID, value))
                {
                    _ProductAllocationID = value;
                    afterPropertyChanged();
                }
            }
        }
        private int _ProductAllocationID = 0;

        private TProductAllocation _ProductAllocation = null;
        [GarroraCacheFlag]
        public bool ProductAllocation_CACHED = false;
        /// <summary>
        /// Read with AnyButDraft options. An ID of 0 or a missing record gives null, which stays
        /// cached until the flag is cleared or the setter is used.
        /// </summary>
        public TProductAllocation ProductAllocation
        {
            get
            {
                if (!ProductAllocation_CACHED)
                {
                    try
                    {
                        if (_ProductAllocationID > 0)
                        {
                            this._ProductAllocation = new TProductAllocation(_ProductAllocationID, eReadOptions.AnyButDraft);
                            // The loaded allocation is parented to this item so allocation code
                            // can reach the job line.
                            this._ProductAllocation.ParentObject = this;
                        }
                        else
                        {
                            this._ProductAllocation = null;
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                        this._ProductAllocation = null;
                    }

                    ProductAllocation_CACHED = true;
                }

                return _ProductAllocation;
            }
            set
            {
                // Assigning keeps the stored ID in step and marks the value as cached, so an
                // unsaved allocation is not reloaded by ID.
                this._ProductAllocation = value;
                if (value == null)
                {
                    this._ProductAllocationID = 0;
                }
                else
                {
                    this._ProductAllocationID = value.ID;
                }
                ProductAllocation_CACHED = true;
            }
        }

        /// <summary>
        /// Empty string when there is no product.
        /// </summary>
        [GarroraReportOptions(true, false, "Package Description")]
        public string ProductPackageDescription
        {
            get
            {
                if (Product != null) return this.Product.PackageDescription;
                return "";
            }
        }
        public TProduct Product
        {
            get
            {
                if (this.ProductAllocation == null) return null;
                else return this.ProductAllocation.Product;
            }
        }
        public string ProductCode
        {
            get
            {
                if (Product == null) return "";
                return Product.ProductCode;
            }
        }
        public string ProductCodeAndType
        {
            get
            {
                if (Product == null) return "";
                return Product.ProductCodeAndType;
            }
        }
        /// <summary>
        /// The setter is ignored when there is no allocation or the value is null. Otherwise it
        /// changes the allocation's product.
        /// </summary>
        public int? ProductID
        {
            get
            {
                if (ProductAllocation == null) return null;
                if (ProductAllocation.Product == null) return null;
                return ProductAllocation.Product.ID;
            }
            set
            {
                if (ProductAllocation != null && value != null) ProductAllocation.ProductID = value.Value;
            }
        }
        #endregion

        /// <summary>
        /// quick return for remote - hours and mins as a datetime
        /// the actual decimal return (json and asmx) is only accurate to set decimal places
        /// if it's 5.99 it can come back as 5.9916666666666668 for example
        /// </summary>
        /// <remarks>sensible limits for hourly durations will never mean this will go to the next day etc </remarks>
        public DateTime HoursDurationDateTime
        {
            get
            {
                // write explicit as HH could be day of the month
                // hhmm format needed for remote display

                int hrs = Convert.ToInt32(Math.Truncate(HoursDurationDecimal));
                // Minutes are rounded, so a stored 5.99 shows as 5:59 (0.99*60 = 59.4). The date
                // part is today and carries no meaning.
                int mins = Convert.ToInt32(Math.Round((this.HoursDurationDecimal - Convert.ToDecimal(hrs)) * 60, 0));
                DateTime result = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                result = result.AddHours(hrs);
                result = result.AddMinutes(mins);
                return result;
            }
            set
            {
                // Minutes are kept to 4 places here, unlike the 2 places CalcHrsDuration uses. The
                // field is written directly, so no change event is raised.
                _HoursDurationDecimal = Convert.ToDecimal(value.Hour) + Convert.ToDecimal(Math.Round(Convert.ToDecimal(value.Minute) / 60, 4));
                RecalcTax();
            }
        }

        /// <summary>
        /// Formatted with the job currency's display format. Without a job or currency, plain
        /// ToString is used.
        /// </summary>
        [GarroraReportOptions(true, false, "Cost Total (Job Currency)")]
        public string CostTotalFormatted
        {
            get { string result = CostTotal.ToString(); if (Job != null && Job.Currency != null) result = this.CostTotal.ToString(Job.Currency.DisplayFormat); return result; }
        }
        /// <summary>
        /// Converts from the job's currency and rate to the default currency's with
        /// Utils.ConvertBetweenExchangeRates. Without a job, the value is returned unconverted.
        /// </summary>
        [GarroraReportOptions(true, false, "Cost Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal CostTotalNativeCurrency
        {
            get
            {
                decimal output = CostTotal;
                if (Job != null) output = Utils.ConvertBetweenExchangeRates(CostTotal, Job.CurrencyID, Job.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                return output;
            }
        }

        [DataMember]
        public decimal CostTotal
        {
            get
            {
                //
                // IF YOU ARE EXPECTING TO SUM A NUMBER OF COSTTOTAL'S USE TALLYCOST on TJOB
                //
                if (this.CostFromPOItems && this.POItems.Count > 0) return this.POItemsTotalInJobCurrency;
                // When PO costing applies, it returns before the switch and skips the group
                // multiplication below. Otherwise material cost divides by unit of sale, time cost
                // adds work, travel and mileage cost, and misc cost is quantity times CostEach.
                decimal _ret = 0;
                switch (this.ItemType)
                {
                    case eItemType.Material:
                        // Material cost uses the same quantity/unit-of-sale divisor as the sell
                        // total, but no markup.
                        _ret = (this.Quantity / this.UnitOfSale) * this._CostEach;
                        break;
                    case eItemType.Time:
                        _ret = this.WorkCostTotal + this.TravelCostTotal + this.MileageCostTotal;
                        break;
                    case eItemType.Misc:
                        _ret = this.Quantity * this._CostEach;
                        break;
                    default:
                        _ret = 0;
                        break;//Don't know how to cost
                }
                // Example: a cost of 12.50 per item in a group of quantity 4 gives 50.00. Any
                // non-null parent is cast to IHasGroupedItems here, so a parent must implement it.
                TItemGroup group = null;
                //Where we are dealing with child objects we want to repeat the costTotal and total by the item group qty
                if (ParentObject != null)
                    group = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate (TItemGroup o) { return o.ID == GroupID; });
                if (group != null) return Rounding.Round(_ret * group.Qty);
                return Rounding.Round(_ret);
            }
            // Assignments are ignored; cost is always computed.
            set
            {
                // do nothing at this point as this is v3 legacy 
                return;
            }
        }


        /// <summary>
        /// Total 200 and cost 150 give 25%. A Total of 0 gives an empty string instead of dividing
        /// by zero.
        /// </summary>
        [GarroraReportOptions(true, false, "Profit Margin (%)")]
        public string ProfitMarginPercent
        {
            get
            {
                if (this.Total == 0) return "";
                return Rounding.Round(((this.Total - this.CostTotal) / this.Total) * 100, 2).ToString() + "%";
            }
        }
        /// <summary>
        /// Total minus cost, formatted like CostTotalFormatted.
        /// </summary>
        [GarroraReportOptions(true, false, "Profit (Job Currency)")]
        public string ProfitFormatted
        {
            get { string result = (Total - CostTotal).ToString(); if (Job != null && Job.Currency != null) result = (this.Total - this.CostTotal).ToString(Job.Currency.DisplayFormat); return result; }
        }
        /// <summary>
        /// Converted in the same way as CostTotalNativeCurrency.
        /// </summary>
        [GarroraReportOptions(true, false, "Profit (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal ProfitNativeCurrency
        {
            get
            {
                decimal output = (Total - CostTotal);
                if (Job != null) output = Utils.ConvertBetweenExchangeRates(Total - CostTotal, Job.CurrencyID, Job.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                return output;
            }
        }

        /// <summary>
        /// Uses the job currency format when available, plain ToString otherwise.
        /// </summary>
        [GarroraReportOptions(true, false, "Total (Job Currency)")]
        public string TotalFormatted
        {
            get
            {
                string result = Total.ToString();
                if (Job != null && Job.Currency != null) result = this.Total.ToString(Job.Currency.DisplayFormat);
                return result;
            }
        }
        [GarroraReportOptions(true, false, "Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalNativeCurrency
        {
            get
            {
                // not SetProperty this is a transient
                decimal output = Total;
                if (Job != null) output = Utils.ConvertBetweenExchangeRates(Total, Job.CurrencyID, Job.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                return output;
            }
        }

        [DataMember]
        [Garrora.Remote.RemoteFieldListDefinition(
            "Total",
            "",
            Garrora.Remote.RemoteFieldListSpecialDataType.NONE,
            -1,
            false,
            true,
            new Core.eMinorFlavour[] { Core.eMinorFlavour.Garrora },
            new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice },
            false)]
        public decimal Total
        {
            get
            {
                decimal _ret = 0;
                switch (this.ItemType)
                {
                    case eItemType.Material:
                        // Material sell total is quantity divided by unit of sale, times price,
                        // plus markup. Quantity 10, unit 4, price 8 and markup 25 give 2.5*8 = 20,
                        // plus 5, so 25. UnitOfSale is never below 1, so the division is defined.
                        _ret = (this.Quantity / this.UnitOfSale) * this._Price;
                        decimal markupAddOn = _ret / 100 * this._Markup;
                        _ret = _ret + markupAddOn;
                        break;
                    // Time items add the work, travel and mileage charge-out totals, each already
                    // rounded.
                    case eItemType.Time:
                        _ret = this.WorkTotal + this.TravelTotal + this.MileageTotal;
                        break;
                    case eItemType.Misc:
                        // Misc items ignore UnitOfSale and Markup.
                        _ret = this.Quantity * this._Price;
                        break;
                    default: _ret = 0;
                        break;//Don't know how to price
                }
                // Items without a parent are never multiplied by a group quantity, whatever
                // GroupID holds. With a parent, the group is looked up in the parent's in-memory
                // groups: 25 per item in a group of quantity 3 gives 75.
                TItemGroup group = null;
                //Where we are dealing with child objects we want to repeat the costTotal and total by the item group qty
                if (ParentObject != null)
                    group = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate (TItemGroup o) { return o.ID == GroupID; });
                if (group != null) return Rounding.Round(_ret * group.Qty);
                else return Rounding.Round(_ret);
            }
            // Total is always computed, so assigned values are dropped. The stored Total column is
            // written on save and read back only into _Total.
            set { } // Total is always calculated based on quantities and rates but the interface requires a setter
        }

        /// <summary>
        /// ID -1 with no read options creates an unsaved item. The main constructor reads from the
        /// database only for positive IDs.
        /// </summary>
        public TJobItem()
            : this(-1, TBase.eReadOptions.none)
        { }

        /// <summary>
        /// Sets the parent right after construction, so Job and the group lookups work through the
        /// parent from the start.
        /// </summary>
        public TJobItem(TBase parentBaseObject)
            : this(-1, eReadOptions.none)
        {
            this.ParentObject = parentBaseObject;
        }

        /// <summary>
        /// True except during AddWithoutDefaults and AddForRemote.
        /// </summary>
        private bool _addDefaultValues = true;

        /// <summary>
        /// StockAllocationDetails is set before any database read. A positive ID loads the row at
        /// once; any other ID leaves the defaults.
        /// </summary>
        public TJobItem(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            this.StockAllocationDetails = new Garrora.Stock.Items.StockLocationDetails();
            this._databaseTableName = DatabaseTableName;
            if (ItemID > 0) ReadDatabase();
        }
        /// <summary>
        /// MemberwiseClone copies references, so cached lists and related objects other than the
        /// allocation are shared with the original. Reading clone.ProductAllocation may load it
        /// from the database if it was not cached.
        /// </summary>
        public TJobItem CloneShallow()
        {
            TJobItem clone = (TJobItem)this.MemberwiseClone();
            // The allocation is cloned too, and re-parented to the clone, so the clone does not
            // share the original's allocation.
            if (clone.ProductAllocation != null)
            {
                clone.ProductAllocation = clone.ProductAllocation.CloneShallow();
                clone.ProductAllocation.ParentObject = clone;
            }

            return clone;
        }

        #region Object creation/deletion/retriving methods & properties

        public void Delete()
        {
            base.Delete();
        }
        public void Undelete()
        {
            base.Undelete();
        }
        public Garrora.Stock.Items.StockLocationDetails StockAllocationDetails { get; set; }

        /// <summary>
        /// Selects every row of the JobItem table with no filter placeholder appended, unlike the
        /// job-scoped lists.
        /// </summary>
        public static List<TJobItem> GetList()
        {
            return GetListSQL("select * from [JobItem]");
        }
        public static List<TJobItem> GetList(TBase job)
        {
            return GetList(job, eItemType.All);
        }

        /// <summary>
        /// Runs the SQL as given and loads one item per row, without a parent. GetListEnd runs in
        /// finally, so the reader is released even when a row fails to load.
        /// </summary>
        public static List<TJobItem> GetListSQL(string SQL)
        {
            TJobItem thisItem = new TJobItem();
            List<TJobItem> returnItems = new List<TJobItem>();
            TSuperBase.DbContainer dbc = null;
            int maxItems_DONT_USE_USE_SQL_TOP = -1; // old feature / potentially useful later

            try
            {
                dbc = TSuperBase.GetListStart(SQL);
                int loadedItems = 0;

                while (dbc.dataReader.Read())
                {
                    loadedItems++;
                    thisItem = new TJobItem();
                    thisItem.LoadData(dbc.dataReader, false);
                    returnItems.Add(thisItem);

                    // The limit is -1, so this break never fires.
                    if ((loadedItems >= maxItems_DONT_USE_USE_SQL_TOP) && (maxItems_DONT_USE_USE_SQL_TOP >= 0)) break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }

            return returnItems;
        }

        /// <summary>
        /// Same rows as GetListSQL, typed as TSuperBase for search callers.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> returnItems = new List<TSuperBase>();
            List<TJobItem> items = GetListSQL(SQL);
            foreach (TJobItem tci in items) returnItems.Add(tci);
            return returnItems;
        }
        /// <summary>
        /// Each item is parented to the job passed in. When that is a TJob, Job returns it without
        /// a read, and Total finds groups through it. The type filter runs in memory after all of
        /// the job's rows are read.
        /// </summary>
        public static List<TJobItem> GetList(TBase job, eItemType type)
        {
            TJobItem thisItem = new TJobItem(job);
            List<TJobItem> returnItems = new List<TJobItem>();
            TSuperBase.DbContainer dbc = null;
            int maxItems_DONT_USE_USE_SQL_TOP = -1; // old feature / potentially useful later

            try
            {
                // {!dad} is the shared filter placeholder expanded by Sql.Format.
                dbc = TSuperBase.GetListStart(Sql.Format("select * from {0} where jobid = {1} {!dad} ", DatabaseTableName, job.ID));

                int loadedItems = 0;
                while (dbc.dataReader.Read())
                {
                    loadedItems++;
                    thisItem = new TJobItem(job);
                    thisItem.LoadData(dbc.dataReader, false);
                    thisItem.ParentObject = job; // job is a TSB passed into this
                    returnItems.Add(thisItem);

                    if ((loadedItems >= maxItems_DONT_USE_USE_SQL_TOP) && (maxItems_DONT_USE_USE_SQL_TOP >= 0)) break;
                }
                //get job and call filter returning TJobItem objects only
                if (type != eItemType.All)
                {
                    returnItems = returnItems.FindAll(delegate (TJobItem o) { return o.ItemType == type; });
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }
            return returnItems;
        }

        /// <summary>
        /// Same query by ID, but the items have no parent. Job is therefore read by JobID, and
        /// Total and CostTotal skip group multiplication.
        /// </summary>
        public static List<TJobItem> GetList(int jobID, eItemType type)
        {
            TJobItem thisItem = new TJobItem();
            List<TJobItem> returnItems = new List<TJobItem>();
            TSuperBase.DbContainer dbc = null;
            int maxItems_DONT_USE_USE_SQL_TOP = -1; // old feature / potentially useful later

            try
            {
                dbc = TSuperBase.GetListStart(Sql.Format("select * from {0} where jobid = {1} {!dad} ", DatabaseTableName, jobID));

                int loadedItems = 0;
                while (dbc.dataReader.Read())
                {
                    loadedItems++;
                    thisItem = new TJobItem();
                    thisItem.LoadData(dbc.dataReader, false);
                    returnItems.Add(thisItem);

                    if ((loadedItems >= maxItems_DONT_USE_USE_SQL_TOP) && (maxItems_DONT_USE_USE_SQL_TOP >= 0)) break;
                }
                //get job and call filter returning TJobItem objects only
                if (type != eItemType.All)
                {
                    returnItems = returnItems.FindAll(delegate (TJobItem o) { return o.ItemType == type; });
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }
            return returnItems;
        }

        /// <summary>
        /// Get all time items with ItemDate between start and end date.
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public static List<TJobItem> GetListOfTimeItems(DateTime fromDate, DateTime toDate)
        {
            // Both bounds are formatted for the current database. BETWEEN includes both ends, so
            // to cover the last day fully the end must be that day's last moment.
            string fromDateStr = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(fromDate);
            string toDateStr = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(toDate);

            // where TJob doesn't have deleted true and TJob is not a template
            string templateCondition = Sql.Format(" {!dad} ", true, TJob.DatabaseTableName);

            // a join is needed since there will be many items on a job and this is not redundant.
            string itemCondition = Sql.Format(" {!dad} ", true, DatabaseTableName);
            // Only rows stored as TIME are matched. They are joined to their job on JobID so the
            // job-level conditions can apply.
            return GetListSQL(
                              Sql.Format(
                              "SELECT {0}.* FROM {0} INNER JOIN {1} ON {1}.[ID]={0}.[JobID] " +
                              "WHERE ([ItemDate] BETWEEN {2} AND {3}) AND [ItemType]='TIME' " + templateCondition + " " + itemCondition + " ",
                              DatabaseTableName, TJob.DatabaseTableName, fromDateStr, toDateStr));
        }

        /// <summary>
        /// Matches queued rows on either job ID whose item type text equals the given value, for
        /// example TIME. The originator filter is added only when a GUID is given.
        /// </summary>
        public static List<TJobItem> GetListQueued(int QueuedRecordID, int OriginalRecordID, string ItemType, string originatorGUID)
        {
            string SQL;
            // Single quotes are doubled because these strings are placed inside quoted SQL
            // literals.
            string safeItemType = (ItemType ?? "").Replace("'", "''");
            if (string.IsNullOrEmpty(originatorGUID))
            {
                SQL = Sql.Format("select * from {0} where (JobID = {1} OR JobID = {2}) and Queued = {true} AND ItemType = '{3}' {!deleted} {!draft}"
                    , DatabaseTableName, QueuedRecordID, OriginalRecordID, safeItemType);
            }
            else
            {
                SQL = Sql.Format("select * from {0} where (JobID = {1} OR JobID = {2}) and Queued = {true} AND ItemType = '{3}' AND OriginatorDBGUID = '{4}' {!deleted} {!draft}"
                    , DatabaseTableName, QueuedRecordID, OriginalRecordID, safeItemType, originatorGUID.Replace("'", "''"));
            }
            return TJobItem.GetListSQL(SQL);
        }

        public static List<TJobItem> GetListWithOutstandingAllocations()
        {
            TJobItem thisItem = new TJobItem();
            List<TJobItem> returnItems = new List<TJobItem>();
            TSuperBase.DbContainer dbc = null;
            int maxItems_DONT_USE_USE_SQL_TOP = -1; // old feature / potentially useful later

            try
            {
                // a join is needed since there will be many items on a job and this is not redundant.

                // where TJob doesn't have deleted true and TJob is not a template
                string templateCondition = Sql.Format(" {!dad} ", true, TJob.DatabaseTableName);

                string itemCondition = Sql.Format(" {!dad} ", true, TJobItem.DatabaseTableName);

                string allocCondition = Sql.Format(" {!dad} ", true, TProductAllocation.DatabaseTableName);

                // The outer query selects full rows by ID, because the grouped inner query can
                // return only grouped columns. Example: an allocation quantity of 5 with stock
                // allocations of 2 and 1 sums to 3, so the item is selected.
                string find = @"SELECT * FROM JobItem WHERE ID IN (";
                find += "SELECT JobItem.ID ";
                find += "FROM (Job INNER JOIN (JobItem INNER JOIN (ProductAllocation INNER JOIN Product ON Product.ID=ProductAllocation.ProductID) ";
                find += "ON ProductAllocation.ID = JobItem.ProductAllocationID) ON JobItem.JobID = Job.ID) ";
                find += "LEFT JOIN StockAllocation ON StockAllocation.ProductAllocationID = ProductAllocation.ID ";
                find += "WHERE ProductAllocation.ControlsStock = {true} ";
                find += "AND Product.ProductType = 'Stock' ";
                find = find + templateCondition + itemCondition + allocCondition + " ";
                find += "GROUP BY JobItem.ID, ProductAllocation.Quantity ";
                // Selects stock-controlled stock lines whose stock allocations add up to less than
                // the allocated quantity, including lines with no stock allocations at all and a
                // positive quantity.
                find += "HAVING (SUM(StockAllocation.Quantity) < ProductAllocation.Quantity) OR ((SUM(StockAllocation.Quantity) IS NULL) AND (ProductAllocation.Quantity > 0)) ";
                find += ")";

                find = Sql.Format(find);

                dbc = TSuperBase.GetListStart(find);
                int loadedItems = 0;
                while (dbc.dataReader.Read())
                {
                    loadedItems++;
                    thisItem = new TJobItem();
                    thisItem.LoadData(dbc.dataReader, false);
                    returnItems.Add(thisItem);

                    if ((loadedItems >= maxItems_DONT_USE_USE_SQL_TOP) && (maxItems_DONT_USE_USE_SQL_TOP >= 0)) break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }
            return returnItems;
        }

        /// <summary>
        /// All rows that point at one product allocation, with the shared filter placeholder
        /// applied.
        /// </summary>
        public static List<TJobItem> GetListForPA(int productAllocationID)
        {
            TJobItem thisItem = new TJobItem();
            List<TJobItem> returnItems = new List<TJobItem>();
            TSuperBase.DbContainer dbc = null;
            int maxItems_DONT_USE_USE_SQL_TOP = -1; // old feature / potentially useful later

            try
            {
                dbc = TSuperBase.GetListStart(Sql.Format("select * from {0} where productallocationID = {1} {!dad} ", DatabaseTableName, productAllocationID));

                int loadedItems = 0;
                while (dbc.dataReader.Read())
                {
                    loadedItems++;
                    thisItem = new TJobItem();
                    thisItem.LoadData(dbc.dataReader, false);
                    returnItems.Add(thisItem);

                    if ((loadedItems >= maxItems_DONT_USE_USE_SQL_TOP) && (maxItems_DONT_USE_USE_SQL_TOP >= 0)) break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }
            return returnItems;
        }

        /// <summary>
        /// Deleting archives the row instead of removing it.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Check
        /// </summary>
        public override bool SomethingChangedDeep
        {
            // True when this item changed or its allocation reports a deep change.
            get
            {
                bool somethingChanged = false;

                if (this.SomethingChanged) somethingChanged = true;
                else
                if (this.ProductAllocation != null && this.ProductAllocation.SomethingChangedDeep) somethingChanged = true;

                return somethingChanged;
            }
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Version is passed by reference to DoUpdate and copied back to VersionNumber
            // afterwards.
            int Version = VersionNumber;
            ArrayList items = new ArrayList();

            // TPA knows about this TJI, but TJI can't have a reference to the TPA,
            // or things get on an infinite loop.
            if (_ProductAllocation != null)
            {
                // The allocation is saved first so its ID exists when this row writes
                // ProductAllocationID. Its stock allocations are marked stale so the next read
                // reloads them.
                if (_ProductAllocation.SomethingChangedDeep && !_ProductAllocation.InMemoryDeleted)
                {
                    if (_ProductAllocation.ID <= 0)
                    {
                        _ProductAllocation.Add();
                    }

                    _ProductAllocation.Update();

                    // Stock Allocations changed in GoTru require a re-fetch before
                    // the Stock Allocations in the TPA for this Job are correct.
                    _ProductAllocation.StockAllocations_CACHED = false;

                }
                // A deleted allocation is removed only if it was saved. An unsaved one is simply
                // not written.
                if (_ProductAllocation.ID > 0 && _ProductAllocation.InMemoryDeleted)
                {
                    _ProductAllocation.Delete();
                }
            }


            // Nothing is written for an unchanged live item, though the allocation work above has
            // already run.
            if (this.SomethingChanged || isDraft)
            {
                // Drafts may be saved without a type or date. A live save must have both.
                if (!isDraft)
                {

                    if (this.ItemType == eItemType.Unknown)
                    {
                        throw new GarroraValidationException("ItemType must be set");
                    }
                    if (this.ItemDate == DateTime.MinValue)
                    {
                        throw new GarroraValidationException("ItemDate must be set");
                    }
                }
                string itemTypeString;

                // These strings match the cases that LoadDataSpecific reads back.
                switch (this.ItemType)
                {
                    case eItemType.Time:
                        itemTypeString = "TIME";
                        break;
                    case eItemType.Misc:
                        itemTypeString = "MISC";
                        break;
                    case eItemType.Material:
                        itemTypeString = "MATERIAL";
                        break;
                    default:
                        itemTypeString = "UNKNOWN";
                        break;
                }

                // Column names here must match the names read in LoadDataSpecific.
                items.Add(new TBase.columnInfo("JobID", this.JobID));
                items.Add(new TBase.columnInfo("LocationID", this.LocationID));
                // Queued rows keep the raw ID, because their allocation may not be loadable here.
                if (this.Queued) items.Add(new TBase.columnInfo("ProductAllocationID", this.ProductAllocationID));
                else
                    if (this.ProductAllocation == null) items.Add(new TBase.columnInfo("ProductAllocationID", 0));
                else items.Add(new TBase.columnInfo("ProductAllocationID", this.ProductAllocation.ID));
                items.Add(new TBase.columnInfo("ItemDate", this.ItemDate));
                items.Add(new TBase.columnInfo("Quantity", this.Quantity));
                items.Add(new TBase.columnInfo("QuantityDispatched", this.DispatchedStockQty));
                items.Add(new TBase.columnInfo("UnitOfSale", this.UnitOfSale));
                items.Add(new TBase.columnInfo("Price", this.Price));
                items.Add(new TBase.columnInfo("Markup", this.Markup));
                items.Add(new TBase.columnInfo("ItemType", itemTypeString));
                items.Add(new TBase.columnInfo("ItemOrder", this.ItemOrder));
                items.Add(new TBase.columnInfo("PartRef", this.PartRef));
                items.Add(new TBase.columnInfo("Description_PlainText", this.Description_PlainText));
                items.Add(new TBase.columnInfo("Description_HTML", this.Description));
                items.Add(new TBase.columnInfo("Description_Formatted", this.Description_Formatted));
                // was a date now a time
                _StartTime = new DateTime(ItemDate.Year, ItemDate.Month, ItemDate.Day, _StartTime.Hour, _StartTime.Minute, StartTime.Second);
                items.Add(new TBase.columnInfo("StartTime", this.StartTime));
                _EndTime = new DateTime(ItemDate.Year, ItemDate.Month, ItemDate.Day, _EndTime.Hour, _EndTime.Minute, _EndTime.Second);
                items.Add(new TBase.columnInfo("EndTime", this.EndTime));
                items.Add(new TBase.columnInfo("TravelTime", this.TravelTimeDecimal));
                items.Add(new TBase.columnInfo("Mileage", this.Mileage));
                items.Add(new TBase.columnInfo("CostEach", this.CostEach));
                items.Add(new TBase.columnInfo("CostRate", this.CostRate));
                // Computed totals are stored alongside the inputs for reporting. The stored values
                // are not used as inputs when the row is read back.
                items.Add(new TBase.columnInfo("CostTotal", this.CostTotal));
                items.Add(new TBase.columnInfo("ContactID", this.ContactID));
                items.Add(new TBase.columnInfo("ContactCompanyID", this.ContactCompanyID));
                items.Add(new TBase.columnInfo("TaxCodeID", this.TaxCodeID));
                items.Add(new TBase.columnInfo("TaxRate", this.TaxRate));
                items.Add(new TBase.columnInfo("TaxAmount", this.TaxAmount));
                items.Add(new TBase.columnInfo("TaxAmountNotRounded", this.TaxAmountNotRounded));
                items.Add(new TBase.columnInfo("v3Total", this.v3Total));
                items.Add(new TBase.columnInfo("CostFromPOItem", this.CostFromPOItems));
                items.Add(new TBase.columnInfo("ChargeOutRate_Description", this.ChargeOutRate_Description));
                items.Add(new TBase.columnInfo("ChargeOutRate_FirstX", this.ChargeOutRate_FirstX));
                items.Add(new TBase.columnInfo("ChargeOutRate_FirstXRate", this.ChargeOutRate_FirstXRate));
                items.Add(new TBase.columnInfo("ChargeOutRate_Rate", this.ChargeOutRate_Rate));
                items.Add(new TBase.columnInfo("CostRate_Description", this.CostRate_Description));
                items.Add(new TBase.columnInfo("CostRate_FirstX", this.CostRate_FirstX));
                items.Add(new TBase.columnInfo("CostRate_FirstXRate", this.CostRate_FirstXRate));
                items.Add(new TBase.columnInfo("CostRate_Rate", this.CostRate_Rate));
                items.Add(new TBase.columnInfo("TravelChargeOutRate_Description", this.TravelChargeOutRate_Description));
                items.Add(new TBase.columnInfo("TravelChargeOutRate_FirstX", this.TravelChargeOutRate_FirstX));
                items.Add(new TBase.columnInfo("TravelChargeOutRate_FirstXRate", this.TravelChargeOutRate_FirstXRate));
                items.Add(new TBase.columnInfo("TravelChargeOutRate_Rate", this.TravelChargeOutRate_Rate));
                items.Add(new TBase.columnInfo("TravelCostRate_Description", this.TravelCostRate_Description));
                items.Add(new TBase.columnInfo("TravelCostRate_FirstX", this.TravelCostRate_FirstX));
                items.Add(new TBase.columnInfo("TravelCostRate_FirstXRate", this.TravelCostRate_FirstXRate));
                items.Add(new TBase.columnInfo("TravelCostRate_Rate", this.TravelCostRate_Rate));
                items.Add(new TBase.columnInfo("TravelAtWorkRates", this.TravelAtWorkRates));
                items.Add(new TBase.columnInfo("MileageChargeOutRate_Description", this.MileageChargeOutRate_Description));
                items.Add(new TBase.columnInfo("MileageChargeOutRate_FirstX", this.MileageChargeOutRate_FirstX));
                items.Add(new TBase.columnInfo("MileageChargeOutRate_FirstXRate", this.MileageChargeOutRate_FirstXRate));
                items.Add(new TBase.columnInfo("MileageChargeOutRate_Rate", this.MileageChargeOutRate_Rate));
                items.Add(new TBase.columnInfo("MileageCostRate_Description", this.MileageCostRate_Description));
                items.Add(new TBase.columnInfo("MileageCostRate_FirstX", this.MileageCostRate_FirstX));
                items.Add(new TBase.columnInfo("MileageCostRate_FirstXRate", this.MileageCostRate_FirstXRate));
                items.Add(new TBase.columnInfo("MileageCostRate_Rate", this.MileageCostRate_Rate));
                // Total and CostTotal are evaluated at this point, so a save can trigger PO, job
                // and group loads.
                items.Add(new TBase.columnInfo("Total", this.Total));
                items.Add(new TBase.columnInfo("StatusClassificationID", this.StatusClassificationID));
                items.Add(new TBase.columnInfo("HoursDurationDecimal", this.HoursDurationDecimal));
                items.Add(new TBase.columnInfo("OutwardTravelStartTime", this.OutwardTravelStartTime));
                items.Add(new TBase.columnInfo("OutwardTravelEndTime", this.OutwardTravelEndTime));
                items.Add(new TBase.columnInfo("ReturnTravelStartTime", this.ReturnTravelStartTime));
                items.Add(new TBase.columnInfo("ReturnTravelEndTime", this.ReturnTravelEndTime));

                items.Add(new TBase.columnInfo("OutwardTravelDate", this.OutwardTravelDate));
                items.Add(new TBase.columnInfo("ReturnTravelDate", this.ReturnTravelDate));

                items.Add(new TBase.columnInfo("GroupID", this.GroupID));

                items.Add(new TBase.columnInfo("SupplierID", this.SupplierID));


                // DoUpdate returns the row ID, so a new item receives its ID here.
                int newID = base.DoUpdate(items, ref Version, isDraft);
                // The version is read back from the field because DoUpdate no longer returns it by
                // reference.
                this.VersionNumber = Version; //version incremented by base.DoUpdate() but no longer passed back by ref
                ID = newID;
            }
        }

        #endregion

        /// <summary>
        /// The reader and connection are closed in finally. When no row is read, the fields keep
        /// their defaults.
        /// </summary>
        protected override void ReadDatabase()
        {
            System.Data.Common.DbDataReader SPDataReader = this.ReadDbRow();

            if (SPDataReader != null)
            {
                try
                {
                    if (SPDataReader.Read())
                    {
                        LoadData(SPDataReader, false);
                    }
                }
                finally
                {
                    SPDataReader.Close();
                    this.CloseConnection();
                }
            }
        }

        /// <summary>
        /// A missing column throws IndexOutOfRangeException, which is passed to MissingColumnError.
        /// Fields read before the missing column keep their new values; later fields keep their old
        /// values.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            string temp = "";

            try
            {
                _JobID = TBase.AssignValue(this._JobID, dr["JobID"]);
                _LocationID = TBase.AssignValue(this._LocationID, dr["LocationID"]);
                _ProductAllocationID = TBase.AssignValue(this._ProductAllocationID, dr["ProductAllocationID"]);
                _Quantity = TBase.AssignValue(this._Quantity, dr["Quantity"]);
                _QuantityDispatched = TBase.AssignValue(this._QuantityDispatched, dr["QuantityDispatched"]);
                _Price = TBase.AssignValue(this._Price, dr["Price"]);
                _Markup = TBase.AssignValue(this._Markup, dr["Markup"]);
                _UnitOfSale = TBase.AssignValue(this._UnitOfSale, dr["UnitOfSale"]);
                // Zero or negative units of sale from old rows are normalised to 1 on load,
                // matching the setter.
                if (this._UnitOfSale <= 0)
                {
                    this._UnitOfSale = 1;
                }
                _ItemDate = TBase.AssignValue(this._ItemDate, dr["ItemDate"]);
                _Total = TBase.AssignValue(this._Total, dr["Total"]);
                _PartRef = TBase.AssignValue(this._PartRef, dr["PartRef"]);
                _Description = TBase.AssignValue(this._Description, dr["Description_HTML"]);
                _Description_Formatted = TBase.AssignValue(this._Description_Formatted, dr["Description_Formatted"]);
                _StartTime = TBase.AssignValue(this._StartTime, dr["StartTime"]);
                _EndTime = TBase.AssignValue(this._EndTime, dr["EndTime"]);
                _TravelTime = TBase.AssignValue(this._TravelTime, dr["TravelTime"]);
                _Mileage = TBase.AssignValue(this._Mileage, dr["Mileage"]);
                _CostEach = TBase.AssignValue(this._CostEach, dr["CostEach"]);
                _CostRate = TBase.AssignValue(this._CostRate, dr["CostRate"]);
                _CostTotal = TBase.AssignValue(this._CostTotal, dr["CostTotal"]);
                _ContactID = TBase.AssignValue(this._ContactID, dr["ContactID"]);
                _ContactCompanyID = TBase.AssignValue(this._ContactCompanyID, dr["ContactCompanyID"]);
                _TaxCodeID = TBase.AssignValue(this._TaxCodeID, dr["TaxCodeID"]);
                _TaxRate = TBase.AssignValue(this._TaxRate, dr["TaxRate"]);
                _TaxAmount = TBase.AssignValue(this._TaxAmount, dr["TaxAmount"]);
                _TaxAmountNotRounded = TBase.AssignValue(this._TaxAmountNotRounded, dr["TaxAmountNotRounded"]);
                _v3Total = TBase.AssignValue(this._v3Total, dr["v3Total"]);
                _ItemOrder = TBase.AssignValue(this._ItemOrder, dr["ItemOrder"]);
                _CostFromPOItem = TBase.AssignValue(this._CostFromPOItem, dr["CostFromPOItem"]);
                // The ItemType text maps back to the enum. Unrecognised text becomes Unknown,
                // which a live save rejects.
                temp = TBase.AssignValue(temp, dr["ItemType"]);
                switch (temp)
                {
                    case "TIME":
                        this._ItemType = eItemType.Time;
                        break;
                    case "MISC":
                        this._ItemType = eItemType.Misc;
                        break;
                    // Old rows typed EXPENSES load as Misc and are saved back as MISC.
                    case "EXPENSES":
                        this._ItemType = eItemType.Misc;//not an error above - 'misc' not 'expenses' WARNING!!
                        break;
                    case "MATERIAL":
                        this._ItemType = eItemType.Material;
                        break;
                    default:
                        this._ItemType = eItemType.Unknown;
                        break;
                }
                _ChargeOutRate_Description = TBase.AssignValue(this._ChargeOutRate_Description, dr["ChargeOutRate_Description"]);
                _ChargeOutRate_FirstX = TBase.AssignValue(this._ChargeOutRate_FirstX, dr["ChargeOutRate_FirstX"]);
                _ChargeOutRate_FirstXRate = TBase.AssignValue(this._ChargeOutRate_FirstXRate, dr["ChargeOutRate_FirstXRate"]);
                _ChargeOutRate_Rate = TBase.AssignValue(this._ChargeOutRate_Rate, dr["ChargeOutRate_Rate"]);
                _CostRate_Description = TBase.AssignValue(this._CostRate_Description, dr["CostRate_Description"]);
                _CostRate_FirstX = TBase.AssignValue(this._CostRate_FirstX, dr["CostRate_FirstX"]);
                _CostRate_FirstXRate = TBase.AssignValue(this._CostRate_FirstXRate, dr["CostRate_FirstXRate"]);
                _CostRate_Rate = TBase.AssignValue(this._CostRate_Rate, dr["CostRate_Rate"]);
                _TravelChargeOutRate_Description = TBase.AssignValue(this._TravelChargeOutRate_Description, dr["TravelChargeOutRate_Description"]);
                _TravelChargeOutRate_FirstX = TBase.AssignValue(this._TravelChargeOutRate_FirstX, dr["TravelChargeOutRate_FirstX"]);
                _TravelChargeOutRate_FirstXRate = TBase.AssignValue(this._TravelChargeOutRate_FirstXRate, dr["TravelChargeOutRate_FirstXRate"]);
                _TravelChargeOutRate_Rate = TBase.AssignValue(this._TravelChargeOutRate_Rate, dr["TravelChargeOutRate_Rate"]);
                _TravelCostRate_Description = TBase.AssignValue(this._TravelCostRate_Description, dr["TravelCostRate_Description"]);
                _TravelCostRate_FirstX = TBase.AssignValue(this._TravelCostRate_FirstX, dr["TravelCostRate_FirstX"]);
                _TravelCostRate_FirstXRate = TBase.AssignValue(this._TravelCostRate_FirstXRate, dr["TravelCostRate_FirstXRate"]);
                _TravelCostRate_Rate = TBase.AssignValue(this._TravelCostRate_Rate, dr["TravelCostRate_Rate"]);
                _TravelAtWorkRates = TBase.AssignValue(this._TravelAtWorkRates, dr["TravelAtWorkRates"]);
                _MileageChargeOutRate_Description = TBase.AssignValue(this._MileageChargeOutRate_Description, dr["MileageChargeOutRate_Description"]);
                _MileageChargeOutRate_FirstX = TBase.AssignValue(this._MileageChargeOutRate_FirstX, dr["MileageChargeOutRate_FirstX"]);
                _MileageChargeOutRate_FirstXRate = TBase.AssignValue(this._MileageChargeOutRate_FirstXRate, dr["MileageChargeOutRate_FirstXRate"]);
                _MileageChargeOutRate_Rate = TBase.AssignValue(this._MileageChargeOutRate_Rate, dr["MileageChargeOutRate_Rate"]);
                _MileageCostRate_Description = TBase.AssignValue(this._MileageCostRate_Description, dr["MileageCostRate_Description"]);
                _MileageCostRate_FirstX = TBase.AssignValue(this._MileageCostRate_FirstX, dr["MileageCostRate_FirstX"]);
                _MileageCostRate_FirstXRate = TBase.AssignValue(this._MileageCostRate_FirstXRate, dr["MileageCostRate_FirstXRate"]);
                _MileageCostRate_Rate = TBase.AssignValue(this._MileageCostRate_Rate, dr["MileageCostRate_Rate"]);
                _StatusClassificationID = TBase.AssignValue(this._StatusClassificationID, dr["StatusClassificationID"]);
                // this used to be a virtual field - the Hours from start and end times
                if (dr["HoursDurationDecimal"] == System.DBNull.Value)
                {
                    // Start and end times are already loaded by this point, so the recalculation
                    // sees the row's values.
                    this.CalcHrsDuration();
                }
                else
                {
                    _HoursDurationDecimal = TBase.AssignValue(_HoursDurationDecimal, dr["HoursDurationDecimal"]);
                }
                // TravelTime was loaded directly earlier, so loading the travel times here does
                // not recompute it.
                _OutwardTravelStartTime = TBase.AssignValue(this._OutwardTravelStartTime, dr["OutwardTravelStartTime"]);
                _OutwardTravelEndTime = TBase.AssignValue(this._OutwardTravelEndTime, dr["OutwardTravelEndTime"]);
                _ReturnTravelStartTime = TBase.AssignValue(this._ReturnTravelStartTime, dr["ReturnTravelStartTime"]);
                _ReturnTravelEndTime = TBase.AssignValue(this._ReturnTravelEndTime, dr["ReturnTravelEndTime"]);
                _OutwardTravelDate = TBase.AssignValue(this._OutwardTravelDate, dr["OutwardTravelDate"]);
                _ReturnTravelDate = TBase.AssignValue(this._ReturnTravelDate, dr["ReturnTravelDate"]);

                _GroupID = TBase.AssignValue(this._GroupID, dr["GroupID"]);

                _SupplierID = TBase.AssignValue(this._SupplierID, dr["SupplierID"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        /// <summary>
        /// Example: "Job Item (Time)".
        /// </summary>
        public override string ToString()
        {
            return "Job Item (" + this.ItemTypeString + ")";
        }

        /// <summary>
        /// These static fields initialise in declaration order from the object metadata.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TJobItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TJobItem)].FriendlyName;

        /// <summary>
        /// Composite index named JobIDIndex on the job ID and the row state flags. It matches the
        /// list queries that filter on jobid.
        /// </summary>
        public static void CreateIndexes()
        {
            string[] cols = { "[JobID]", "[Archived]", "[Deleted]", "[__Draft]", "[Queued]" };
            Sql.Execute(TSQLBuild.BuildIndexSQL(TJobItem.DatabaseTableName, "JobIDIndex", cols), false);
        }
    }
}
