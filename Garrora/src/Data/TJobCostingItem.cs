/*
 * Represents one costed line on a project, as a material, time or miscellaneous item, and computes
 * its totals, cost, tax and report breakdowns from stored quantities, prices and tiered rates. A
 * database row is loaded into the backing fields by LoadDataSpecific. Changes go through setters
 * that call propertyChangeChecks before assigning and afterPropertyChanged after, and
 * UpdateSpecific writes the fields back as a column list. Most related objects (project, quote
 * item, group, supplier, product, purchase order, invoice and credit items) are read lazily and
 * kept behind public or private *_CACHED flags that the matching ID setters clear. Time items
 * price work, travel and mileage, each with a first-tier allowance and a normal rate. Totals are
 * multiplied by the quantity of the item's group when the parent object holds item groups.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.Common;
using System.Reflection;
using System.Text;

using System.Linq;
using Garrora.Utilities;
using Garrora.Interfaces;
using Core.Exceptions;

namespace Garrora.Data
{
    /// <summary>
    /// One class serves material, time and misc lines through the interfaces it implements. The
    /// ItemType value decides which formulas Total and CostTotal use, and whether the rate and
    /// markup setters keep each other in step.
    /// </summary>
    public class TJobCostingItem : TBase, ISortableItem, ITimeItem, IItem, IAmAListType, IMaterialItem, IMiscItem, IHasProduct, IIsLinkable, IHasTaxCode, IItemHasSupplier, IHasItemGroup
    {
        /// <summary>
        /// The table name and friendly name are looked up once from TConst.ObjectMetadata, keyed on
        /// this type, when the class is first used. The two overrides below hand them to the base
        /// class so that reads and writes go to this item's table.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TJobCostingItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TJobCostingItem)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        // internal member vars
        private int _ProjectID;
        private int _ContactID;
        private int _ContactCompanyID;
        private decimal _Quantity;
        private decimal _Price;
        private decimal _Markup;
        /// <summary>
        /// _Total and _CostTotal are filled from the database row in LoadDataSpecific. The public
        /// Total and CostTotal properties recompute their values on every read and do not use these
        /// fields.
        /// </summary>
        private decimal _Total;
        private int _UnitOfSale;
        private decimal _ItemOrder;
        private eItemType _ItemType;
        private decimal _CostTotal;
        private int _LocationID;

        /// <summary>
        /// Builds a comma-separated list of the distinct job numbers across JobItems, in the order
        /// first seen. For example, job items with numbers A, B, A produce "A, B". If no job items
        /// are linked, the result is an empty string.
        /// </summary>
        public string JobNumbers
        {
            get
            {
                List<string> jobNumbers = new List<string>();
                foreach (Garrora.Data.TJobItem jobItem in JobItems)
                {
                    if (!jobNumbers.Contains(jobItem.JobNumber))
                    {
                        jobNumbers.Add(jobItem.JobNumber);
                    }
                }
                StringBuilder sb = new StringBuilder();
                foreach (string s in jobNumbers)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(s);
                }
                return sb.ToString();
            }
        }

        #region JobItems
        List<TJobItem> _JobItems = null;
        [GarroraCacheFlag()]
        public bool JobItems_CACHED = false;
        /// <summary>
        /// Reads every TJobItem linked to this item in either direction through TLinker, then
        /// caches the list. Setting JobItems_CACHED back to false makes the next read query the
        /// links again.
        /// </summary>
        public List<TJobItem> JobItems
        {
            get
            {
                if (!JobItems_CACHED)
                {
                    _JobItems = new List<TJobItem>();
                    foreach (TBase linkedObj in TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, this))
                    {
                        _JobItems.Add((TJobItem)linkedObj);
                    }
                    JobItems_CACHED = true;
                }
                return _JobItems;
            }
        }
        #endregion

        #region Groups
        /// <summary>
        /// Allows an item to be assiged to a group.
        /// </summary>
        private int _GroupID = 0;

        public int GroupID
        {
            get
            {
                return _GroupID;
            }
            set
            {
                // When the group changes, the ItemGroup cache is cleared so the next read resolves
                // the new ID. RecalcTax is also called, though its body is empty.
                if (propertyChangeChecks(this, _GroupID, value))
                {
                    _GroupID = value;
                    ItemGroup_CACHED = false;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Gives the enum name of ItemType as text, for example "Time" or "Material".
        /// </summary>
        public string GroupedItemType
        {
            get { return ItemType.ToString(); }
        }

        [GarroraReportOptions(true, false, "Group")]
        public string ItemGroupName
        {
            get
            {
                // Returns an empty string rather than null when no group resolves, so report
                // columns always get text.
                if (ItemGroup == null)
                {
                    return "";
                }
                return ItemGroup.Description;
            }
        }

        public decimal GroupOrder
        {
            get
            {
                // Returns 0 when the item has no resolvable group; ItemGroupOrder below computes
                // the same value.
                if (ItemGroup == null)
                {
                    return 0;
                }
                return ItemGroup.Order;
            }
        }

        #region ItemGroup

        private TItemGroup _ItemGroup = null;
        [GarroraCacheFlag()]
        public bool ItemGroup_CACHED = false;
        public TItemGroup ItemGroup
        {
            get
            {
                // The group is taken from one of two sources. If the parent implements
                // IHasGroupedItems, the group comes from the parent's in-memory ItemGroups list by
                // ID, with no database read, and is null when no ID matches. Otherwise it is read
                // from the database, archived records included, only when GroupID is positive; a
                // missing record yields null. Either result is cached until GroupID changes.
                if (!ItemGroup_CACHED)
                {
                    if (ParentObject != null && ParentObject is IHasGroupedItems)
                    {
                        TItemGroup itemGroup = ((IHasGroupedItems)ParentObject).ItemGroups.Find(o => o.ID == GroupID);
                        _ItemGroup = itemGroup;
                    }
                    else
                    {
                        _ItemGroup = null;
                        try
                        {
                            if (GroupID > 0)
                            {
                                _ItemGroup = new TItemGroup(GroupID, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    ItemGroup_CACHED = true;
                }
                return _ItemGroup;
            }
        }
        #endregion ItemGroup

        #endregion Groups

        #region Supplier
        /// <summary>
        /// Allows a Supplier to be assigned to an item.
        /// </summary>
        private int _SupplierID = 0;
        public int SupplierID
        {
            get
            {
                return _SupplierID;
            }
            set
            {
                // A changed supplier ID clears the Supplier cache so that Supplier and
                // SupplierString read the new company.
                if (propertyChangeChecks(this, _SupplierID, value))
                {
                    _SupplierID = value;
                    Supplier_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, false, "Supplier")]
        public string SupplierString
        {
            get
            {
                if (Supplier == null)
                {
                    return "";
                }
                return Supplier.DisplayName;
            }
        }

        #region Supplier
        private TCompany _Supplier = null;
        [GarroraCacheFlag()]
        public bool Supplier_CACHED = false;
        public TCompany Supplier
        {
            get
            {
                // The supplier is read as a TCompany, archived records included, only when
                // SupplierID is positive. A zero ID, or a record that is not found, gives null.
                // The result stays cached until SupplierID changes.
                if (!Supplier_CACHED)
                {
                    _Supplier = null;
                    try
                    {
                        if (SupplierID > 0)
                        {
                            _Supplier = new TCompany(SupplierID, eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    Supplier_CACHED = true;
                }
                return _Supplier;
            }
        }
        #endregion Supplier
        #endregion Supplier
        /// <summary>
        /// The item total not rounded at all! Only used for tax calculations.
        /// </summary>
        private decimal _v3Total;
        /// <summary>
        /// This is public because it is used for loading exported data in TSearchAndReplaceHistoryExport. Use Total elsewhere.
        /// </summary>
        public decimal v3Total
        {
            get
            {
                return _v3Total;
            }
            // Unlike the other setters, this one passes no old or new value to
            // propertyChangeChecks. It assigns without comparing and raises no
            // afterPropertyChanged.
            set
            {
                propertyChangeChecks();
                _v3Total = value;
            }
        }

        #region travel (time supplier)
        /// <summary>
        /// Date for which the outward time is calculated.
        /// Can't just store time without Date, because travel typically crosses day boundaries.
        /// </summary>
        private DateTime _OutwardTravelDate;
        /// <summary>
        /// Date for which the return time is calculated.
        /// Can't just store time without Date, because travel typically crosses day boundaries.
        /// </summary>
        private DateTime _ReturnTravelDate;

        /// <summary>
        /// A plain stored date. The ItemDate setter moves it along with the item date while the two
        /// still match; see ItemDate.
        /// </summary>
        public DateTime OutwardTravelDate
        {
            get
            {
                return _OutwardTravelDate;
            }
            set
            {
                if (propertyChangeChecks(this, _OutwardTravelDate, value))
                {
                    _OutwardTravelDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime ReturnTravelDate
        {
            get
            {
                return _ReturnTravelDate;
            }
            set
            {
                if (propertyChangeChecks(this, _ReturnTravelDate, value))
                {
                    _ReturnTravelDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// All four travel times start at midnight today. With every start equal to every end,
        /// CalcTravelTimeFromOutwardAndReturn yields zero travel hours.
        /// </summary>
        private DateTime _OutwardTravelStartTime = DateTime.Today.Date;
        public DateTime OutwardTravelStartTime
        {
            get
            {
                return _OutwardTravelStartTime;
            }
            set
            {
                if (propertyChangeChecks(this, _OutwardTravelStartTime, value))
                {
                    _OutwardTravelStartTime = value;
                    // Each of the four travel-time setters recomputes TravelTimeDecimal. Any hours
                    // typed straight into TravelTimeDecimal are overwritten as soon as one of
                    // these times changes.
                    CalcTravelTimeFromOutwardAndReturn();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _OutwardTravelEndTime = DateTime.Today.Date;
        public DateTime OutwardTravelEndTime
        {
            get
            {
                return _OutwardTravelEndTime;
            }
            set
            {
                if (propertyChangeChecks(this, _OutwardTravelEndTime, value))
                {
                    _OutwardTravelEndTime = value;
                    CalcTravelTimeFromOutwardAndReturn();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _ReturnTravelStartTime = DateTime.Today.Date;
        public DateTime ReturnTravelStartTime
        {
            get
            {
                return _ReturnTravelStartTime;
            }
            set
            {
                if (propertyChangeChecks(this, _ReturnTravelStartTime, value))
                {
                    _ReturnTravelStartTime = value;
                    CalcTravelTimeFromOutwardAndReturn();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _ReturnTravelEndTime = DateTime.Today.Date;
        public DateTime ReturnTravelEndTime
        {
            get
            {
                return _ReturnTravelEndTime;
            }
            set
            {
                if (propertyChangeChecks(this, _ReturnTravelEndTime, value))
                {
                    _ReturnTravelEndTime = value;
                    CalcTravelTimeFromOutwardAndReturn();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Calculate item TravelTime (decimal hrs) from times entered for outward and return journeys.
        /// </summary>
        private void CalcTravelTimeFromOutwardAndReturn()
        {
            // Adds the outward and return spans to get decimal hours. Example: outward 22:30 to
            // 01:15 crosses midnight, so the end is placed on the next day, giving 2h45m, which is
            // 2.75. Return 09:00 to 09:20 gives 0h20m, which is 0.33. The total is 3.08. Only the
            // Hours and Minutes parts of each span are used, so seconds are dropped.
            decimal travelTime = 0;

            // Outward journey
            if (OutwardTravelStartTime.TimeOfDay <= OutwardTravelEndTime.TimeOfDay)
            {
                // Travel is within a day of the start date
                TimeSpan ts = OutwardTravelEndTime - OutwardTravelStartTime;
                // Minutes become a fraction of an hour rounded to two places before being added,
                // so 45 minutes gives 0.75 and 20 minutes gives 0.33.
                travelTime = Convert.ToDecimal(ts.Hours) + Math.Round(Convert.ToDecimal(ts.Minutes) / 60, 2);
            }
            else
            {
                // Travel crosses at least one day boundary
                TimeSpan ts = OutwardTravelStartTime.Date.AddDays(1).AddTicks(OutwardTravelEndTime.TimeOfDay.Ticks) - OutwardTravelStartTime;
                // The end time of day is laid onto the calendar day after the start's date. For
                // example, 22:30 to 01:15 measures 2h45m whatever date the end value itself
                // carries.
                travelTime = Convert.ToDecimal(ts.Hours) + Math.Round(Convert.ToDecimal(ts.Minutes) / 60, 2);
            }

            // Return journey
            if (ReturnTravelStartTime.TimeOfDay <= ReturnTravelEndTime.TimeOfDay)
            {
                // Travel is within a day of the start date
                TimeSpan ts = ReturnTravelEndTime - ReturnTravelStartTime;
                // The return span is added to the outward total using the same two-branch rule.
                travelTime += Convert.ToDecimal(ts.Hours) + Math.Round(Convert.ToDecimal(ts.Minutes) / 60, 2);
            }
            else
            {
                // Travel crosses at least one day boundary
                TimeSpan ts = ReturnTravelStartTime.Date.AddDays(1).AddTicks(ReturnTravelEndTime.TimeOfDay.Ticks) - ReturnTravelStartTime;
                travelTime += Convert.ToDecimal(ts.Hours) + Math.Round(Convert.ToDecimal(ts.Minutes) / 60, 2);
            }

            // The result is assigned through the TravelTimeDecimal property rather than the field,
            // so its change check, RecalcTax and afterPropertyChanged all run.
            TravelTimeDecimal = travelTime;
        }

        /// <summary>
        /// Set the four times for when outward and return travel start and end.
        /// </summary>
        /// <param name="outwardDate"></param>
        /// <param name="outwardStartTime"></param>
        /// <param name="outwardEndTime"></param>
        /// <param name="returnDate"></param>
        /// <param name="returnStartTime"></param>
        /// <param name="returnEndTime"></param>
        public void SetOutwardAndReturnTravelTimes(DateTime outwardDate, DateTime outwardStartTime, DateTime outwardEndTime, DateTime returnDate, DateTime returnStartTime, DateTime returnEndTime)
        {
            // Writes the six backing fields directly. No change checks or notifications run, and
            // TravelTimeDecimal keeps its previous value because
            // CalcTravelTimeFromOutwardAndReturn is not called.
            _OutwardTravelDate = outwardDate;
            _OutwardTravelStartTime = outwardStartTime;
            _OutwardTravelEndTime = outwardEndTime;
            _ReturnTravelDate = returnDate;
            _ReturnTravelStartTime = returnStartTime;
            _ReturnTravelEndTime = returnEndTime;
        }
        #endregion travel

        #region Status
        /// <summary>
        /// Allows status / classification
        ///
        /// </summary>
        private int _StatusClassificationID = 0;
        public int StatusClassificationID
        {
            get
            {
                return _StatusClassificationID;
            }
            set
            {
                if (propertyChangeChecks(this, _StatusClassificationID, value))
                {
                    // Clears the StatusClassification cache so that the next read loads the
                    // classification for the new ID.
                    _StatusClassificationID = value;
                    StatusClassification_CACHED = false;
                }
                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
            }
        }

        #region StatusClassification
        [GarroraCacheFlag()]
        private bool StatusClassification_CACHED = false;
        private TClassification _StatusClassification;
        public TClassification StatusClassification
        {
            get
            {
                // Reads the classification for the current ID, archived records included, even
                // when the ID is zero. If the record is not found, RecordNotFoundException is
                // caught and the result stays null. The result is cached until the ID changes.
                if (!StatusClassification_CACHED)
                {
                    _StatusClassification = null;
                    try
                    {
                        _StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    StatusClassification_CACHED = true;
                }
                return _StatusClassification;
            }
        }
        #endregion StatusClassification
        #endregion Status
        #region Misc
        private bool _CostFromPOItem;
        /// <summary>
        /// When true and at least one purchase order item is linked, CostTotal returns
        /// POItemsTotalInQuoteCurrency instead of the formula for the item type. The value is saved
        /// to the CostFromPOItem column.
        /// </summary>
        public bool CostFromPOItems
        {
            get
            {
                return _CostFromPOItem;
            }
            set
            {
                if (propertyChangeChecks(this, _CostFromPOItem, value))
                {
                    _CostFromPOItem = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private bool _TravelAtWorkRates;
        /// <summary>
        /// When true, every travel charge-out and travel cost getter returns the matching work rate
        /// field instead. The travel fields themselves stay stored and settable, but they are
        /// ignored until the flag is cleared.
        /// </summary>
        public bool TravelAtWorkRates
        {
            get
            {
                return _TravelAtWorkRates;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelAtWorkRates, value))
                {
                    _TravelAtWorkRates = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #region For report

        public string QuoteNumber
        {
            get
            {
                // Returns an empty string when no quote can be reached through the linked quote
                // item.
                if(Quote == null)
                {
                    return "";
                }
                return Quote.FullQuoteNumber;
            }
        }

        /// <summary>
        /// privide normal rate hours for Job Sheet Item Print export
        /// (travel time)
        /// </summary>
        public decimal TravelDurationAtNormalRate
        {
            get
            {
                // Counts the travel hours beyond the first-tier allowance, clamped at zero. With
                // an allowance of 1, 3.5 hours of travel gives 2.5 and 0.5 hours gives 0.
                decimal  hrsAtNormalRate = TravelTimeDecimal - TravelChargeOutRate_FirstX;
                if (hrsAtNormalRate < 0)
                {
                    hrsAtNormalRate = 0;
                }

                return hrsAtNormalRate;
            }
        }

        /// <summary>
        /// privide first rate hours for Job Sheet Item Print export
        /// (travel time)
        /// </summary>
        public decimal TravelDurationAtFirstRate
        {
            get
            {
                // Gives the smaller of the travel hours and the first-tier allowance. With an
                // allowance of 1, 3.5 hours gives 1 and 0.5 hours gives 0.5. For non-negative
                // travel this and the normal-rate hours add up to TravelTimeDecimal.
                decimal hrsAtFirstRate = TravelChargeOutRate_FirstX;
                if (TravelTimeDecimal < TravelChargeOutRate_FirstX)
                {
                    hrsAtFirstRate = TravelTimeDecimal;
                }

                return hrsAtFirstRate;
            }
        }

        /// <summary>
        /// privide normal rate hours for Job Sheet Item Print export
        /// (travel time)
        /// </summary>
        public TimeSpan TravelDurationAtNormalRateHrs
        {
            get
            {
                // Splits decimal hours into whole hours and minutes for a TimeSpan.
                // Convert.ToInt32 rounds to the nearest minute, so 2.75 gives 2h45m and 2.33 gives
                // 0.33 × 60 = 19.8, which is 20 minutes.
                int   minuteAwHrParsed = Convert.ToInt32(Math.Truncate(TravelDurationAtNormalRate));
                int fractionMinuteAwHrParsed = Convert.ToInt32(((TravelDurationAtNormalRate) - minuteAwHrParsed) * 60);

                return new System.TimeSpan(minuteAwHrParsed, fractionMinuteAwHrParsed, 0);
            }
        }

        /// <summary>
        /// privide first rate hours for Job Sheet Item Print export
        /// (travel time)
        /// </summary>
        public TimeSpan TravelDurationAtFirstRateHrs
        {
            get
            {
                // Uses the same hour and minute split as the normal-rate version, applied to the
                // first-tier travel hours.
                int minuteAwHrParsed = Convert.ToInt32(Math.Truncate(TravelDurationAtFirstRate));
                int fractionMinuteAwHrParsed = Convert.ToInt32(((TravelDurationAtFirstRate) - minuteAwHrParsed) * 60);

                return new System.TimeSpan(minuteAwHrParsed, fractionMinuteAwHrParsed, 0);
            }
        }

        /// <summary>
        /// privide normal rate hours for Job Sheet Item Print export
        /// (work time)
        /// </summary>
        public decimal WorkCostDurationAtNormalRate
        {
            get
            {
                // The cost-side split uses CostRate_FirstX while the charge-side split uses
                // ChargeOutRate_FirstX, so the same hours can divide differently. For example,
                // with 5 hours and a cost tier of 3, 2 hours fall at the normal cost rate.
                decimal costAtNormalRate = HoursDurationDecimal - CostRate_FirstX;
                if (costAtNormalRate < 0)
                {
                    costAtNormalRate = 0;
                }

                return costAtNormalRate;
            }
        }

        /// <summary>
        /// privide first rate hours for Job Sheet Item Print export
        /// (work time)
        /// </summary>
        public decimal WorkCostDurationAtFirstRate
        {
            get
            {
                // Gives the smaller of the worked hours and the cost-side allowance. With 5 hours
                // and a tier of 3 this is 3; with 2 hours it is 2.
                decimal hrsAtFirstRate = CostRate_FirstX;
                if (HoursDurationDecimal < CostRate_FirstX)
                {
                    hrsAtFirstRate = HoursDurationDecimal;
                }

                return hrsAtFirstRate;
            }
        }

        /// <summary>
        /// privide normal rate hours for Job Sheet Item Print export
        /// (work time)
        /// </summary>
        public decimal WorkDurationAtNormalRate
        {
            get
            {
                // Counts the worked hours beyond the charge-out allowance, clamped at zero. With 5
                // hours and ChargeOutRate_FirstX of 2 this gives 3.
                decimal hrsAtNormalRate = HoursDurationDecimal - ChargeOutRate_FirstX;
                if (hrsAtNormalRate < 0)
                {
                    hrsAtNormalRate = 0;
                }

                return hrsAtNormalRate;
            }
        }

        /// <summary>
        /// privide first rate hours for Job Sheet Item Print export
        /// (work time)
        /// </summary>
        public decimal WorkDurationAtFirstRate
        {
            get
            {
                // Gives the smaller of the worked hours and the charge-out allowance. With 5 hours
                // and a tier of 2 this is 2; with 1.5 hours it is 1.5.
                decimal hrsAtFirstRate = ChargeOutRate_FirstX;
                if (HoursDurationDecimal < ChargeOutRate_FirstX)
                {
                    hrsAtFirstRate = HoursDurationDecimal;
                }

                return hrsAtFirstRate;
            }
        }

        /// <summary>
        /// privide normal rate hours for Job Sheet Item Print export
        /// </summary>
        public TimeSpan WorkDurationAtNormalRateHrs
        {
            get
            {
                // Splits work hours into a TimeSpan the same way as travel: whole hours are
                // truncated and the remainder × 60 is rounded to the nearest minute, so 3.25 gives
                // 3h15m.
                int minuteAwHrParsed = Convert.ToInt32(Math.Truncate(WorkDurationAtNormalRate));
                int fractionMinuteAwHrParsed = Convert.ToInt32(((WorkDurationAtNormalRate) - minuteAwHrParsed) * 60);

                return new System.TimeSpan(minuteAwHrParsed, fractionMinuteAwHrParsed, 0);
            }
        }

        /// <summary>
        /// privide first rate hours for Job Sheet Item Print export
        /// </summary>
        public TimeSpan WorkDurationAtFirstRateHrs
        {
            get
            {
                int minuteAwHrParsed = Convert.ToInt32(Math.Truncate(WorkDurationAtFirstRate));
                int fractionMinuteAwHrParsed = Convert.ToInt32(((WorkDurationAtFirstRate) - minuteAwHrParsed) * 60);

                return new System.TimeSpan(minuteAwHrParsed, fractionMinuteAwHrParsed, 0);
            }
        }

        /// <summary>
        /// privide first rate miles for Job Sheet Item Print export
        /// </summary>
        public decimal MilesAtFirstRate
        {
            get
            {
                // Gives the smaller of the mileage and the charge-out mileage allowance. With a
                // tier of 50, 120 miles gives 50 and 30 miles gives 30.
                decimal hrsAtFirstRate = MileageChargeOutRate_FirstX;
                if (Mileage < MileageChargeOutRate_FirstX)
                {
                    hrsAtFirstRate = Mileage;
                }

                return hrsAtFirstRate;
            }
        }


        /// <summary>
        /// privide normal rate miles for Job Sheet Item Print export
        /// </summary>
        public decimal MilesAtNormalRate
        {
            get
            {
                // Counts the miles beyond the charge-out allowance, clamped at zero. With a tier
                // of 50, 120 miles gives 70 and 30 miles gives 0.
                decimal milesAtNormalRate = Mileage - MileageChargeOutRate_FirstX;
                if (milesAtNormalRate < 0)
                {
                    milesAtNormalRate = 0;
                }

                return milesAtNormalRate;
            }
        }


        /// <summary>
        /// privide normal rate miles for Job Sheet Item Print export
        /// (Cost)
        /// </summary>
        public decimal MilesCostAtNormalRate
        {
            get
            {
                // Works like MilesAtNormalRate but against the cost-side allowance,
                // MileageCostRate_FirstX. That allowance can differ from the charge-out one.
                decimal milesCostAtNormalRate = Mileage - MileageCostRate_FirstX;
                if (milesCostAtNormalRate < 0)
                {
                    milesCostAtNormalRate = 0;
                }

                return milesCostAtNormalRate;
            }
        }


        /// <summary>
        /// privide first rate miles for Job Sheet Item Print export
        /// (Cost)
        /// </summary>
        public decimal MilesCostAtFirstRate
        {
            get
            {
                // Gives the smaller of the mileage and the cost-side mileage allowance.
                decimal milesCostAtFirstRate = MileageCostRate_FirstX;
                if (Mileage < MileageCostRate_FirstX)
                {
                    milesCostAtFirstRate = Mileage;
                }

                return milesCostAtFirstRate;
            }
        }



        #endregion For report

        #endregion Misc
        #region parents
        // Quotes
        private List<TLinker> _QuoteItemJCItemLinkers_IncludingDeleted;
        [GarroraCacheFlag()]
        public bool QuoteItemJCItemLinkers_IncludingDeleted_CACHED = false;
        

        public List<TLinker> QuoteItemJCItemLinkers
        {
            get
            {
                // Leaves out links marked as deleted in memory. The full list is kept so that
                // UpdateSpecific can still delete those links from the database on save.
                return this.QuoteItemJCItemLinkers_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TLinker> QuoteItemJCItemLinkers_IncludingDeleted
        {
            get
            {
                if (!QuoteItemJCItemLinkers_IncludingDeleted_CACHED)
                {
                    // Loaded once as links to TQuoteItem in either direction with the
                    // QuoteItemJCItem reason. The list stays cached until the flag is reset.
                    _QuoteItemJCItemLinkers_IncludingDeleted = TLinker.GetList(typeof(TQuoteItem), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.QuoteItemJCItem);
                    QuoteItemJCItemLinkers_IncludingDeleted_CACHED = true;
                }
                return _QuoteItemJCItemLinkers_IncludingDeleted;
            }
        }


        public TQuote Quote
        {
            get
            {
                // The quote is reached only through the linked quote item, so the result is null
                // whenever QuoteItem is null.
                if(QuoteItem == null)
                {
                    return null;
                }
                return QuoteItem.Quote;
            }
        }

        private TQuoteItem _QuoteItem = null;
        [GarroraCacheFlag()]
        public bool QuoteItem_CACHED = false;
        public TQuoteItem QuoteItem
        {
            get
            {
                // Only the first non-deleted quote link is used. Whichever end of that link is the
                // quote item table supplies the ID, and only active quote items are read. A
                // missing record leaves the result null. The result is cached until
                // QuoteItem_CACHED is reset.
                if (!QuoteItem_CACHED)
                {
                    _QuoteItem = null;
                    if (QuoteItemJCItemLinkers.Count >= 1)
                    {
                        try
                        {
                            TLinker linker = QuoteItemJCItemLinkers[0];
                            if (linker.Table1 == TQuoteItem.DatabaseTableName)
                            {
                                _QuoteItem = new TQuoteItem(linker.ID1, eReadOptions.Active);
                            }
                            else
                            {
                                _QuoteItem = new TQuoteItem(linker.ID2, eReadOptions.Active);
                            }
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    QuoteItem_CACHED = true;
                }
                return _QuoteItem;
            }
        }

        #region Invoices
        private List<TInvoiceItem> _InvoiceItems;
        [GarroraCacheFlag()]
        public bool InvoiceItems_CACHED = false;

        public bool Invoiced
        {
            get
            {
                // True as soon as one or more TInvoiceItem objects are linked, in either
                // direction.
                return InvoiceItems.Count > 0;
            }
        }

        public List<TInvoiceItem> InvoiceItems
        {
            get
            {
                // Collects every TInvoiceItem linked to this item in either direction and caches
                // the list until InvoiceItems_CACHED is reset.
                if (!InvoiceItems_CACHED)
                {
                    _InvoiceItems = new List<TInvoiceItem>();
                    foreach (Garrora.Data.TBase linkedObj in TLinker.GetListOfLinkedObjects(typeof(TInvoiceItem), TLinker.eLinkDirection.ANY, this))
                    {
                        _InvoiceItems.Add((TInvoiceItem)linkedObj);
                    }
                    InvoiceItems_CACHED = true;
                }
                return _InvoiceItems;
            }
        }

        /// <summary>
        /// A plain in-memory value; LoadDataSpecific and UpdateSpecific neither read nor write it.
        /// </summary>
        public decimal DispatchedStockQty { get; set; }
        #endregion Invoices

        public TCompany Company
        {
            get
            {
                // The company is taken from the project, so it is null when Project is null.
                TCompany coo = null;
                if (Project != null)
                {
                    coo = Project.Company;
                }
                return coo;
            }
        }
        
        private TProject _Project = null;
        [GarroraCacheFlag()]
        public bool Project_CACHED = false;

        public TProject Project
        {
            get
            {
                // When the parent object is a TProject, it is returned directly and ProjectID and
                // the cache are bypassed. Otherwise the project is read once by ProjectID with any
                // read option. For a non-positive ID the cached field, reset to null by the
                // ProjectID setter, is returned.
                if (ParentObject is TProject)
                {
                    return (TProject)ParentObject;
                }

                if (!Project_CACHED)
                {
                    if (ProjectID > 0)
                    {
                        _Project = new TProject(ProjectID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    Project_CACHED = true;
                }
                return _Project;
            }
        }

        public string POItemTotalFormatted
        {
            get
            {

                string format;

                // Formats the converted purchase order total with the project currency's display
                // format.
                format = Project.Currency.DisplayFormat;
                return POItemsTotalInProjectCurrency.ToString(format);
            }
        }

        public decimal POItemsTotalInProjectCurrency
        {
            get
            {
                decimal total = 0;

                decimal projectextRate;
                // Each purchase order item's stored total is divided by its own order's exchange
                // rate and multiplied by the project rate. A zero project rate counts as 1. For
                // example, 200 at order rate 2 with project rate 1.5 gives 150. Items whose order
                // rate is zero add nothing. The sum is rounded to two places once, at the end.
                projectextRate = Project.ExchangeRate;

                if (projectextRate == 0)
                {
                    projectextRate = 1;
                }

                foreach (TPurchaseOrderItem poi in POItems)
                {
                    if (poi.PurchaseOrder.ExchangeRate != 0)
                    {
                        total = total + (poi.TotalStored / poi.PurchaseOrder.ExchangeRate * projectextRate);
                    }
                    else
                    {
                        total = total + 0;
                    }
                }
                total = Rounding.Round(total, 2);

                return total;
            }
        }

        /// <summary>
        /// Forces POItems to rebuild from the links on its next read. PIItems and PCItems keep
        /// their own caches.
        /// </summary>
        public void ClearPOItemsCACHEDFlag()
        {
            POItems_CACHED = false;
        }

        #region POItems
        private List<TPurchaseOrderItem> _POItems;
        [GarroraCacheFlag()]
        public bool POItems_CACHED = false;

        public List<TPurchaseOrderItem> POItems
        {
            get
            {
                if (!POItems_CACHED)
                {
                    _POItems = new List<TPurchaseOrderItem>();

                    foreach (TBase baseObj in TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, this))
                    {
                        // A linked item is kept only if all of these hold: its purchase order
                        // exists; the order is not archived or deleted; the order belongs to this
                        // item's project; and the item is not already in the list. If Project is
                        // null, no item passes.
                        if (baseObj is TPurchaseOrderItem && 
                            ((TPurchaseOrderItem)baseObj).PurchaseOrder != null && 
                            !((TPurchaseOrderItem)baseObj).PurchaseOrder.ArchivedOrDeleted &&
                            Project != null && Project.PurchaseOrders.Exists(o => o.ID == ((TPurchaseOrderItem)baseObj).PurchaseOrderID) &&
                            _POItems.Find(o => o.ID == ((TPurchaseOrderItem)baseObj).ID) == null) // if 1 job item is linked to 2 PO items which are linked together then both will end up in this list
                        {
                            _POItems.Add((TPurchaseOrderItem)baseObj);
                        }
                    }
                    POItems_CACHED = true;
                }
                return _POItems;
            }
        }
        #endregion POItems


        #region PIItems
        private List<TPurchaseInvoiceItem> _PIItems;
        [GarroraCacheFlag()]
        public bool PIItems_CACHED = false;
        public List<TPurchaseInvoiceItem> PIItems
        {
            get
            {
                if (!PIItems_CACHED)
                {
                    _PIItems = new List<TPurchaseInvoiceItem>();

                    foreach (TBase baseObj in TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoiceItem), TLinker.eLinkDirection.ANY, this))
                    {
                        // Directly linked purchase invoice items are kept when their invoice
                        // exists and is not archived or deleted. Each ID is taken once.
                        if (baseObj is TPurchaseInvoiceItem && ((TPurchaseInvoiceItem)baseObj).PurchaseInvoice != null && !((TPurchaseInvoiceItem)baseObj).PurchaseInvoice.ArchivedOrDeleted &&
                            _PIItems.Find(o => o.ID == ((TPurchaseInvoiceItem)baseObj).ID) == null) // if 1 job item is linked to 2 PO items which are linked together then both will end up in this list
                        {
                            _PIItems.Add((TPurchaseInvoiceItem)baseObj);
                        }
                    }
                    // Now also add PI Items from POItems that were directly linked to the po and not via the pi
                    foreach (TPurchaseOrderItem poItem in POItems)
                    {
                        // Invoice items reached through each kept purchase order item are added
                        // when their ID is not already present, so an invoice item linked both
                        // ways appears once. PIItems is built from POItems, so it reflects POItems
                        // as cached at build time.
                        if (poItem.PurchaseOrder != null && !poItem.PurchaseOrder.ArchivedOrDeleted)
                        {
                            foreach (TPurchaseInvoiceItem pii in poItem.PurchaseInvoiceItems)
                            {
                                if (!_PIItems.Exists(o => o.ID == pii.ID))
                                {
                                    _PIItems.Add(pii);
                                }
                            }
                        }
                    }
                    PIItems_CACHED = true;
                }
                return _PIItems;
            }
        }
        #endregion PIItems
        #region PCItems
        private List<TPurchaseCreditItem> _PCItems;
        [GarroraCacheFlag()]
        public bool PCItems_CACHED = false;
        public List<TPurchaseCreditItem> PCItems
        {
            get
            {
                if (!PCItems_CACHED)
                {
                    _PCItems = new List<TPurchaseCreditItem>();
                    // Built from PIItems, so credits follow whatever PIItems held when this list
                    // was first built. Only credit items whose credit exists and is not archived
                    // or deleted are kept.
                    foreach (TPurchaseInvoiceItem pii in PIItems)
                    {
                        foreach (TPurchaseCreditItem pci in pii.PurchaseCreditItems)
                        {
                            if (pci.PurchaseCredit != null && !pci.PurchaseCredit.ArchivedOrDeleted)
                            {
                                _PCItems.Add(pci);
                            }
                        }
                    }
                    PCItems_CACHED = true;
                }
                return _PCItems;
            }
        }
        #endregion PCItems

        public TContact Contact
        {
            get
            {
                // Not cached: each access constructs a new TContact for ContactID, excluding
                // drafts. Repeated reads such as those in ContactName each query again.
                return new TContact(ContactID, eReadOptions.AnyButDraft);
            }
        }

        public string ContactName
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.DisplayName;
                }
                return "";
            }
        }
        #endregion


        private string _PartRef;
        [DatabaseFieldName("PartRef")]
        public string PartRef
        {
            get
            {
                return _PartRef;
            }
            set
            {
                if (propertyChangeChecks(this, _PartRef, value))
                {
                    _PartRef = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private string _Description;
        public string Description
        {
            get
            {
                // Returns an empty string instead of null, so callers and GetPlainText always
                // receive text.
                if (_Description == null)
                {
                    return "";
                }
                return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    // Clearing the plain-text cache makes Description_PlainText derive again from
                    // the new description on its next read.
                    Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private string _Description_PlainText;
        [GarroraCacheFlag()]
        private bool Description_PlainText_CACHED = false;
        [GarroraReportOptions(true, true, "Description (Plain Text)")]
        public string Description_PlainText
        {
            get
            {
                // GetPlainText receives both description forms plus the cache field and flag by
                // reference, so it can fill and mark the cache itself.
                return GetPlainText(Description, Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED);
            }
            set
            {
                // Compares against _Description, then writes the same string into the HTML,
                // formatted and plain-text fields and marks the cache valid. All three forms hold
                // identical text afterwards.
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    _Description_Formatted = value;
                    _Description_PlainText = value;
                    Description_PlainText_CACHED = true;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private string _Description_Formatted;
        public string Description_Formatted
        {
            get
            {
                return _Description_Formatted;
            }
            set
            {
                if (propertyChangeChecks(this, _Description_Formatted, value))
                {
                    _Description_Formatted = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _ItemDate;

        public DateTime ItemDate
        {
            get
            {
                return _ItemDate;
            }
            set
            {
                if (propertyChangeChecks(this, _ItemDate, value))
                {
                    // These flags are computed before _ItemDate is overwritten. A travel date
                    // follows the item date when it is unset (year 1900) or still equal to the old
                    // item date. Example: item date 3rd, outward 3rd, return 4th; moving the item
                    // to the 5th moves outward to the 5th and leaves return on the 4th.
                    bool UpdateOutwardDate = _OutwardTravelDate.Date.Year == 1900 || (_OutwardTravelDate.Date == ItemDate.Date);
                    bool UpdateReturnDate = _ReturnTravelDate.Date.Year == 1900 || (_ReturnTravelDate.Date == ItemDate.Date);

                    _ItemDate = value;

                    // For a time item under a TJob, with the job-sheet setting on, a later item
                    // date pushes the job's EndDate forward. An earlier item date never pulls it
                    // back.
                    if (ParentObject != null && ParentObject is TJob && ItemType == Garrora.eItemType.Time &&
                        Settings.JobSheets.Behaviour.UpdateJobEndDateWhenAddingLabour)
                    {
                        TJob job = (TJob)ParentObject;

                        if (job.EndDate != null && job.EndDate < value)
                        {
                            job.EndDate = value;
                        }
                    }

                    if (UpdateOutwardDate)
                    {
                        // The travel dates are set through their properties, so their change
                        // checks and notifications run as well.
                        OutwardTravelDate = _ItemDate;
                    }

                    if (UpdateReturnDate)
                    {
                        ReturnTravelDate = _ItemDate;
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private decimal _CostEach;
        public decimal CostEach
        {
            get
            {
                return _CostEach;
            }
            set
            {
                if (propertyChangeChecks(this, _CostEach, value))
                {
                    _CostEach = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private decimal _CostRate;
        public decimal CostRate
        {
            get
            {
                return _CostRate;
            }
            set
            {
                if (propertyChangeChecks(this, _CostRate, value))
                {
                    _CostRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Uses the same rule as the travel calculation: hours plus minutes/60 rounded to two
        /// places, moving the end to the next day when its time of day is before the start's.
        /// Examples: 08:00 to 16:45 gives 8.75, and 22:00 to 06:10 gives 8h10m, which is 8.17. The
        /// result is written to the field directly, with no RecalcTax or notification.
        /// </summary>
        private void CalcHrsDuration()
        {
            decimal workTimeInDecimal = 0;

            if (StartTime.TimeOfDay <= EndTime.TimeOfDay)
            {
                // Work time is within a day of the start date
                TimeSpan ts = EndTime - StartTime;
                workTimeInDecimal = Convert.ToDecimal(ts.Hours) + Math.Round(Convert.ToDecimal(ts.Minutes) / 60, 2);
            }
            else
            {
                // Work crosses at least one day boundary
                TimeSpan ts = StartTime.Date.AddDays(1).AddTicks(EndTime.TimeOfDay.Ticks) - StartTime;
                workTimeInDecimal = Convert.ToDecimal(ts.Hours) + Math.Round(Convert.ToDecimal(ts.Minutes) / 60, 2);
            }

            _HoursDurationDecimal = workTimeInDecimal;
        }


        private DateTime _StartTime;
        public DateTime StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                if (propertyChangeChecks(this, _StartTime, value))
                {
                    _StartTime = value;
                    // StartTime and EndTime both recompute the worked hours, so a value typed into
                    // HoursDurationDecimal is overwritten once either time changes.
                    CalcHrsDuration();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _EndTime;
        public DateTime EndTime
        {
            get
            {
                return _EndTime;
            }
            set
            {
                if (propertyChangeChecks(this, _EndTime, value))
                {
                    _EndTime = value;
                    CalcHrsDuration();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private int _ProductID;
        public int? ProductID
        {
            get
            {
                return _ProductID;
            }
            set
            {
                if (propertyChangeChecks(this, _ProductID, value))
                {
                    // The public property is nullable but the field is an int, so the getter never
                    // returns null. A changed ID clears the cached product.
                    _ProductID = (int)value;
                    _Product = null;
                    Product_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int LocationID
        {
            get
            {
                return _LocationID;
            }
            set
            {
                if (propertyChangeChecks(this, _LocationID, value))
                {
                    _LocationID = value;
                    // A changed location clears the PreferredLocation cache flag.
                    PreferredLocation_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private TProductLocation _PreferredLocation;
        [GarroraCacheFlag()]
        public bool PreferredLocation_CACHED = false;
        public TProductLocation PreferredLocation
        {
            get
            {
                if (!PreferredLocation_CACHED)
                {
                    _PreferredLocation = null;
                    // The location is read with any read option only when LocationID is positive.
                    // If it is not found, RecordNotFoundException is caught and the result stays
                    // null.
                    if (LocationID > 0)
                    {
                        try
                        {
                            _PreferredLocation = new TProductLocation(LocationID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                }
                return _PreferredLocation;
            }
        }

        [GarroraReportOptions(true, false, "Package Description")]
        public string ProductPackageDescription
        {
            get
            {
                if(Product != null)
                {
                    // Returns an empty string when no product resolves.
                    return Product.PackageDescription;
                }
                return "";
            }
        }

        #region Product
        private TProduct _Product = null;
        [GarroraCacheFlag()]
        public bool Product_CACHED = false;

        public TProduct Product
        {
            get
            {
                if (!Product_CACHED)
                {
                    // The product is loaded, and the cache flag set, only when ProductID is
                    // positive; a missing record gives null. For a zero ID the getter returns the
                    // field, which the ProductID setter resets to null.
                    if (ProductID.HasValue)
                    {
                        if (ProductID > 0)
                        {
                            _Product = null;
                            try
                            {
                                _Product = new TProduct(ProductID.Value, eReadOptions.Any_USE_WITH_CARE);
                            }
                            catch (RecordNotFoundException)
                            {
                            }
                            Product_CACHED = true;
                        }
                    }
                }

                return _Product;
            }
        }

        public string ProductCodeAndType
        {
            get
            {
                // Returns an empty string when no product resolves.
                if(Product == null)
                {
                    return "";
                }
                return Product.ProductCodeAndType;
            }
        }

        #endregion Product

        #region TaxCode
        private int _TaxCodeID;

        public int TaxCodeID
        {
            get
            {
                return _TaxCodeID;
            }
            set
            {
                if (propertyChangeChecks(this, _TaxCodeID, value))
                {
                    // A changed tax code clears the TaxCode cache, and TaxAmount follows on its
                    // next read.
                    _TaxCodeID = value;
                    TaxCode_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraCacheFlag()]
        public bool TaxCode_CACHED = false;
        private TTaxCode _TaxCode;
        public TTaxCode TaxCode
        {
            get
            {
                if (!TaxCode_CACHED)
                {
                    // Constructs the tax code for TaxCodeID with any read option on first access
                    // and caches it until TaxCodeID changes.
                    _TaxCode = new TTaxCode(TaxCodeID, eReadOptions.Any_USE_WITH_CARE);
                    TaxCode_CACHED = true;
                }
                return _TaxCode;
            }
        }
        #endregion TaxCode

        public decimal TaxAmountNotRounded
        {
            get
            {
                decimal taxAmount = 0m;
                if (TaxCode != null)
                {
                    // Tax is a percentage of the already rounded Total. For example, a Total of
                    // 250.00 at rate 15 gives 37.5.
                    taxAmount = Total * TaxCode.TaxRate / 100m;
                }
                return taxAmount;
            }
        }


        public decimal TaxAmount
        {
            get
            {
                // Rounds the unrounded tax to two places, so 37.456 becomes 37.46. TotalGross adds
                // this rounded figure to Total.
                return Rounding.Round(TaxAmountNotRounded, 2);
            }
        }
        /// <summary>
        /// Its body is empty. Tax is derived from Total on every read, so the setters that call
        /// this get nothing extra from it.
        /// </summary>
        public void RecalcTax()
        {
            // total is not recalced when TaxCodeID changed because you neeed to set it with the GUI control.
        }

        public decimal TotalGross
        {
            get
            {
                return Total + TaxAmount;
            }
        }

        #region Contact
        #region TJobCostingItem - ContactID

        public int ContactID
        {
            get
            {
                return _ContactID;
            }
            set
            {
                // Changing the contact touches no cache; Contact builds a new object from
                // ContactID on every read anyway.
                if (propertyChangeChecks(this, _ContactID, value))
                {
                    _ContactID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TJobCostingItem - ContactID
        #endregion Contact

        #region TJobCostingItem - WorkRate
        private decimal _WorkRate;

        public decimal WorkRate
        {
            get
            {
                return _WorkRate;
            }
            set
            {
                if (propertyChangeChecks(this, _WorkRate, value))
                {
                    // WorkRate and WorkCostRate are loaded and saved, but the totals in this class
                    // use the ChargeOutRate_* and CostRate_* tiers instead.
                    _WorkRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TJobCostingItem - WorkRate
        #region TJobCostingItem - WorkCostRate
        private decimal _WorkCostRate;

        public decimal WorkCostRate
        {
            get
            {
                return _WorkCostRate;
            }
            set
            {
                if (propertyChangeChecks(this, _WorkCostRate, value))
                {
                    _WorkCostRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        public decimal WorkTotal
        {
            get
            {
                // Splits worked hours into first-tier and normal hours exactly as
                // WorkDurationAtFirstRate and WorkDurationAtNormalRate do.
                decimal hrsAtNormalRate = HoursDurationDecimal - ChargeOutRate_FirstX;
                if (hrsAtNormalRate < 0)
                {
                    hrsAtNormalRate = 0;
                }

                decimal hrsAtFirstRate = ChargeOutRate_FirstX;
                if (HoursDurationDecimal < ChargeOutRate_FirstX)
                {
                    hrsAtFirstRate = HoursDurationDecimal;
                }

                // With no first tier, the charge is simply rate × hours. The zero check also keeps
                // the next branch from dividing by ChargeOutRate_FirstX when it is zero.
                if (ChargeOutRate_FirstX == 0)
                {
                    return Rounding.Round((ChargeOutRate_Rate * hrsAtNormalRate));
                }
                else
                {
                    // FirstXRate is the price of the whole first tier and is pro-rated by the
                    // share used. Example: tier 2 hours at 100, normal rate 40, 5 hours gives 100
                    // × 2/2 + 40 × 3 = 220. With 1 hour it gives 100 × 1/2 = 50.
                    return Rounding.Round((ChargeOutRate_FirstXRate * hrsAtFirstRate) / ChargeOutRate_FirstX + (ChargeOutRate_Rate * hrsAtNormalRate));
                }
            }
        }

        public decimal WorkCostTotal
        {
            get
            {
                decimal costAtNormalRate = HoursDurationDecimal - CostRate_FirstX;
                if (costAtNormalRate < 0)
                {
                    costAtNormalRate = 0;
                }

                decimal hrsAtFirstRate = CostRate_FirstX;
                if (HoursDurationDecimal < CostRate_FirstX)
                {
                    hrsAtFirstRate = HoursDurationDecimal;
                }

                // The cost side uses the same tier formula with the CostRate_* fields. For
                // example, tier 3 hours at 90, normal 25, 5 hours gives 90 + 50 = 140.
                if (CostRate_FirstX == 0)
                {
                    return Rounding.Round((CostRate_Rate * costAtNormalRate));
                }
                else
                {
                    return Rounding.Round((CostRate_FirstXRate * hrsAtFirstRate) / CostRate_FirstX + (CostRate_Rate * costAtNormalRate));
                }
            }
        }
        #endregion TJobCostingItem - WorkCostRate

        #region HoursDuration
        private decimal _HoursDurationDecimal;

        public decimal HoursDurationDecimal
        {
            get
            {
                return _HoursDurationDecimal;
            }
            set
            {
                if (propertyChangeChecks(this, _HoursDurationDecimal, value))
                {
                    // Setting hours directly stays in effect only until StartTime or EndTime next
                    // change, because both recompute this field.
                    _HoursDurationDecimal = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }


        }

        public DateTime HoursDurationDateTime
        {
            get
            {
                // Today's midnight plus the duration, with minutes rounded to the nearest one. For
                // example, 8.75 gives 08:45 today and 8.17 gives 08:10. Durations of 24 hours or
                // more spill into later dates.
                int Hours = Convert.ToInt32(Math.Truncate(HoursDurationDecimal));
                int Minutes = Convert.ToInt32(Math.Round((HoursDurationDecimal - Convert.ToDecimal(Hours)) * 60, 0));

                DateTime retVal = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                retVal = retVal.AddHours(Hours);
                retVal = retVal.AddMinutes(Minutes);

                return retVal;
            }
            set
            {
                // Takes only the hour and minute of the value, with minutes rounded to four
                // places, so 08:10 gives 8.1667. The field is assigned directly, without a change
                // check or afterPropertyChanged.
                _HoursDurationDecimal = Convert.ToDecimal(value.Hour) + Convert.ToDecimal(Math.Round((Convert.ToDecimal(value.Minute) / 60), 4));
                RecalcTax();
            }
        }
        #endregion HoursDuration

        #region TravelTime
        private decimal _TravelTime;

        public decimal TravelTimeDecimal
        {
            get
            {
                return _TravelTime;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelTime, value))
                {
                    _TravelTime = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime TravelTimeDateTime
        {
            get
            {
                // Built on DateTime's default value rather than today. Whole hours use Math.Floor,
                // and the remainder × 60 is rounded to the nearest minute, so 2.75 gives 02:45.
                DateTime dt = new DateTime();
                int Hours = Convert.ToInt32(Math.Floor(_TravelTime));
                int Minutes = Convert.ToInt32((_TravelTime - Hours) * 60);

                dt = dt.AddHours(Hours);
                dt = dt.AddMinutes(Minutes);

                return dt;
            }
            set
            {
                propertyChangeChecks(this);
                // The change check runs before assignment without comparing values. The decimal is
                // hour + minute/60 passed through Rounding.Round, so 02:45 gives 2.75.
                _TravelTime = Rounding.Round((decimal)value.Hour + (Convert.ToDecimal(value.Minute) / 60));
                RecalcTax();
                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion TravelTime
        #region TravelTotal

        public decimal TravelTotal
        {
            get
            {
                // Uses the same tier formula as WorkTotal with the travel charge-out fields, which
                // are the work charge-out fields when TravelAtWorkRates is set. Example: tier 1
                // hour at 30, normal rate 20, 3.5 hours gives 30 + 20 × 2.5 = 80.
                if (TravelChargeOutRate_FirstX == 0)
                {
                    return Rounding.Round((TravelChargeOutRate_Rate * TravelDurationAtNormalRate));
                }
                else
                {
                    return Rounding.Round((TravelChargeOutRate_FirstXRate * TravelDurationAtFirstRate) / TravelChargeOutRate_FirstX + (TravelChargeOutRate_Rate * TravelDurationAtNormalRate));
                }
            }
        }

        #region TravelCostRate
        private decimal _TravelCostRate;

        public decimal TravelCostRate
        {
            get
            {
                return _TravelCostRate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate, value))
                {
                    // TravelCostRate is only loaded and saved; TravelCostTotal uses the
                    // TravelCostRate_* tier fields instead.
                    _TravelCostRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TravelCostRate



        public decimal TravelCostDurationAtNormalRate
        {
            get
            {
                // Counts the travel hours beyond the cost-side allowance, which is CostRate_FirstX
                // when TravelAtWorkRates is set. The result is clamped at zero.
                decimal hrsAtNormalRate = TravelTimeDecimal - TravelCostRate_FirstX;
                if (hrsAtNormalRate < 0)
                {
                    hrsAtNormalRate = 0;
                }

                return hrsAtNormalRate;
            }
        }


        public decimal TravelCostDurationAtFirstRate
        {
            get
            {
                // Gives the smaller of the travel hours and the cost-side travel allowance.
                decimal hrsAtFirstRate = TravelCostRate_FirstX;
                if (TravelTimeDecimal < TravelCostRate_FirstX)
                {
                    hrsAtFirstRate = TravelTimeDecimal;
                }


                return hrsAtFirstRate;
            }
        }


        public decimal TravelCostTotal
        {
            get
            {
                // Uses the same tier formula as TravelTotal but with the travel cost fields. A
                // zero allowance means the cost is just rate × hours.
                if (TravelCostRate_FirstX == 0)
                {
                    return Rounding.Round((TravelCostRate_Rate * TravelCostDurationAtNormalRate));
                }
                else
                {
                    return Rounding.Round((TravelCostRate_FirstXRate * TravelCostDurationAtFirstRate) / TravelCostRate_FirstX + (TravelCostRate_Rate * TravelCostDurationAtNormalRate));
                }
            }
        }

        #region TravelRate
        private decimal _TravelRate;

        public decimal TravelRate
        {
            get
            {
                return _TravelRate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelRate, value))
                {
                    _TravelRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TravelRate

        #endregion TravelTotal

        #region Mileage
        private decimal _Mileage;
        public decimal Mileage
        {
            get
            {
                return _Mileage;
            }
            set
            {
                if (propertyChangeChecks(this, _Mileage, value))
                {
                    // Changing mileage does not recompute anything else; MileageTotal and
                    // MileageCostTotal read it on demand.
                    _Mileage = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #region MileageRate
        private decimal _MileageRate;
        public decimal MileageRate
        {
            get
            {
                return _MileageRate;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageRate, value))
                {
                    // MileageRate and MileageCostRate are only loaded and saved; the mileage
                    // totals use the MileageChargeOutRate_* and MileageCostRate_* tiers.
                    _MileageRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion MileageRate
        #region MileageCostRate
        private decimal _MileageCostRate;
        public decimal MileageCostRate
        {
            get
            {
                return _MileageCostRate;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate, value))
                {
                    _MileageCostRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal MileageTotal
        {
            get
            {
                // Uses the same tier formula applied to miles. Example: tier 50 miles at 20,
                // normal rate 0.5, 120 miles gives 20 × 50/50 + 0.5 × 70 = 55. With no tier it is
                // rate × miles.
                if (MileageChargeOutRate_FirstX == 0)
                {
                    return Rounding.Round((MileageChargeOutRate_Rate * MilesAtNormalRate));
                }
                else
                {
                    return Rounding.Round((MileageChargeOutRate_FirstXRate * MilesAtFirstRate) / MileageChargeOutRate_FirstX + (MileageChargeOutRate_Rate * MilesAtNormalRate));
                }
            }
        }
        public decimal MileageCostTotal
        {
            get
            {
                // The cost-side mileage total works the same way with the MileageCostRate_*
                // fields. Unlike travel, mileage has no switch that borrows work rates.
                if (MileageCostRate_FirstX == 0)
                {
                    return Rounding.Round((MileageCostRate_Rate * MilesCostAtNormalRate));
                }
                else
                {
                    return Rounding.Round((MileageCostRate_FirstXRate * MilesCostAtFirstRate) / MileageCostRate_FirstX + (MileageCostRate_Rate * MilesCostAtNormalRate));
                }
            }
        }
        #endregion MileageCostRate
        #endregion Mileage

        #region ChargeOutRate_X
        private string _ChargeOutRate_Description;
        [DatabaseFieldName("ChargeOutRate_Description")]
        public string ChargeOutRate_Description
        {
            get
            {
                return _ChargeOutRate_Description;
            }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_Description, value))
                {
                    _ChargeOutRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        #region ChargeOutRate_FirstX
        private decimal _ChargeOutRate_FirstX;
        public decimal ChargeOutRate_FirstX
        {
            get
            {
                return _ChargeOutRate_FirstX;
            }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_FirstX, value))
                {
                    _ChargeOutRate_FirstX = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion ChargeOutRate_FirstX
        #region ChargeOutRate_FirstXRate
        private decimal _ChargeOutRate_FirstXRate;
        public decimal ChargeOutRate_FirstXRate
        {
            get
            {
                return _ChargeOutRate_FirstXRate;
            }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_FirstXRate, value))
                {
                    _ChargeOutRate_FirstXRate = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion ChargeOutRate_FirstXRate
        #region ChargeOutRate_Rate
        private decimal _ChargeOutRate_Rate;
        public decimal ChargeOutRate_Rate
        {
            get
            {
                return _ChargeOutRate_Rate;
            }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_Rate, value))
                {
                    _ChargeOutRate_Rate = value;
                    // For time items with a positive cost rate, the markup is recomputed as
                    // (charge − cost) / cost × 100, rounded to two places. For example, charge 60
                    // and cost 40 give 50.00. It is written to _Markup directly so the Markup
                    // setter does not run and rewrite the charge rate.
                    if (ItemType == eItemType.Time && CostRate_Rate > 0)
                    {
                        _Markup = Rounding.Round((ChargeOutRate_Rate - CostRate_Rate) / CostRate_Rate * 100, 2);
                    }
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion ChargeOutRate_Rate
        #endregion ChargeOutRate_X

        #region CostRate_X
        private string _CostRate_Description;
        [DatabaseFieldName("CostRate_Description")]
        public string CostRate_Description
        {
            get
            {
                return _CostRate_Description;
            }
            set
            {
                if (propertyChangeChecks(this, _CostRate_Description, value))
                {
                    _CostRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        #region CostRate_FirstX
        private decimal _CostRate_FirstX;
        public decimal CostRate_FirstX
        {
            get
            {
                return _CostRate_FirstX;
            }
            set
            {
                if (propertyChangeChecks(this, _CostRate_FirstX, value))
                {
                    _CostRate_FirstX = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion CostRate_FirstX
        #region CostRate_FirstXRate
        private decimal _CostRate_FirstXRate;
        public decimal CostRate_FirstXRate
        {
            get
            {
                return _CostRate_FirstXRate;
            }
            set
            {
                if (propertyChangeChecks(this, _CostRate_FirstXRate, value))
                {
                    _CostRate_FirstXRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion CostRate_FirstXRate
        #region CostRate_Rate
        private decimal _CostRate_Rate;
        public decimal CostRate_Rate
        {
            get
            {
                return _CostRate_Rate;
            }
            set
            {
                if (propertyChangeChecks(this, _CostRate_Rate, value))
                {
                    _CostRate_Rate = value;
                    if (ItemType == eItemType.Time && CostRate_Rate > 0)
                    {
                        // The cost rate setter recomputes the markup the same way, so the markup
                        // always reflects whichever of the two rates was set last. A non-positive
                        // cost rate leaves the markup alone and avoids dividing by zero.
                        _Markup = Rounding.Round((ChargeOutRate_Rate - CostRate_Rate) / CostRate_Rate * 100, 2);
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion CostRate_Rate
        #endregion CostRate_X

        #region TravelChargeOutRate_X
        private string _TravelChargeOutRate_Description;
        [DatabaseFieldName("TravelChargeOutRate_Description")]
        public string TravelChargeOutRate_Description
        {
            get
            {
                // With TravelAtWorkRates on, the getter returns the work description while the
                // setter still writes the travel field. UpdateSpecific saves through these
                // getters, so the work values are written into the travel columns while the flag
                // is on.
                if(TravelAtWorkRates)
                {
                    return _ChargeOutRate_Description;
                }
                return _TravelChargeOutRate_Description;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_Description, value))
                {
                    _TravelChargeOutRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region TravelChargeOutRate_FirstX
        private decimal _TravelChargeOutRate_FirstX;
        public decimal TravelChargeOutRate_FirstX
        {
            get
            {
                // Returns the work charge-out allowance while TravelAtWorkRates is set. The stored
                // travel allowance takes effect once the flag is cleared.
                if (TravelAtWorkRates)
                {
                    return _ChargeOutRate_FirstX;
                }
                return _TravelChargeOutRate_FirstX;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_FirstX, value))
                {
                    _TravelChargeOutRate_FirstX = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TravelChargeOutRate_FirstX
        #region TravelChargeOutRate_FirstXRate
        private decimal _TravelChargeOutRate_FirstXRate;
        public decimal TravelChargeOutRate_FirstXRate
        {
            get
            {
                // Returns the work first-tier price while TravelAtWorkRates is set.
                if (TravelAtWorkRates)
                {
                    return _ChargeOutRate_FirstXRate;
                }
                return _TravelChargeOutRate_FirstXRate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_FirstXRate, value))
                {
                    _TravelChargeOutRate_FirstXRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TravelChargeOutRate_FirstXRate
        #region TravelChargeOutRate_Rate
        private decimal _TravelChargeOutRate_Rate;
        public decimal TravelChargeOutRate_Rate
        {
            get
            {
                // Returns the work normal rate while TravelAtWorkRates is set. The setter still
                // updates the travel field and calls RecalcTax.
                if (TravelAtWorkRates)
                {
                    return _ChargeOutRate_Rate;
                }
                return _TravelChargeOutRate_Rate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_Rate, value))
                {
                    _TravelChargeOutRate_Rate = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TravelChargeOutRate_Rate
        #endregion TravelChargeOutRate_X

        #region TravelCostRate_X
        private string _TravelCostRate_Description;
        [DatabaseFieldName("TravelCostRate_Description")]
        public string TravelCostRate_Description
        {
            get
            {
                // The cost-side description also follows the work value while TravelAtWorkRates is
                // set.
                if (TravelAtWorkRates)
                {
                    return _CostRate_Description;
                }
                return _TravelCostRate_Description;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate_Description, value))
                {
                    _TravelCostRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region TravelCostRate_FirstX
        private decimal _TravelCostRate_FirstX;
        public decimal TravelCostRate_FirstX
        {
            get
            {
                // Returns the work cost allowance while TravelAtWorkRates is set.
                if (TravelAtWorkRates)
                {
                    return _CostRate_FirstX;
                }
                return _TravelCostRate_FirstX;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate_FirstX, value))
                {
                    _TravelCostRate_FirstX = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TravelCostRate_FirstX
        #region TravelCostRate_FirstXRate
        private decimal _TravelCostRate_FirstXRate;
        public decimal TravelCostRate_FirstXRate
        {
            get
            {
                // Returns the work cost first-tier price while TravelAtWorkRates is set.
                if (TravelAtWorkRates)
                {
                    return _CostRate_FirstXRate;
                }
                return _TravelCostRate_FirstXRate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate_FirstXRate, value))
                {
                    _TravelCostRate_FirstXRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TravelCostRate_FirstXRate
        #region TravelCostRate_Rate
        private decimal _TravelCostRate_Rate;
        public decimal TravelCostRate_Rate
        {
            get
            {
                // Returns the work cost normal rate while TravelAtWorkRates is set.
                if (TravelAtWorkRates)
                {
                    return _CostRate_Rate;
                }
                return _TravelCostRate_Rate;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelCostRate_Rate, value))
                {
                    _TravelCostRate_Rate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion TravelCostRate_Rate
        #endregion TravelCostRate_X

        #region MileageChargeOutRate_X
        private string _MileageChargeOutRate_Description;
        [DatabaseFieldName("MileageChargeOutRate_Description")]
        public string MileageChargeOutRate_Description
        {
            get
            {
                // The mileage charge-out fields are plain stored values with no fallback to work
                // rates.
                return _MileageChargeOutRate_Description;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_Description, value))
                {
                    _MileageChargeOutRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region MileageChargeOutRate_FirstX
        private decimal _MileageChargeOutRate_FirstX;
        public decimal MileageChargeOutRate_FirstX
        {
            get
            {
                return _MileageChargeOutRate_FirstX;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_FirstX, value))
                {
                    _MileageChargeOutRate_FirstX = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion MileageChargeOutRate_FirstX
        #region MileageChargeOutRate_FirstXRate
        private decimal _MileageChargeOutRate_FirstXRate;
        public decimal MileageChargeOutRate_FirstXRate
        {
            get
            {
                return _MileageChargeOutRate_FirstXRate;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_FirstXRate, value))
                {
                    _MileageChargeOutRate_FirstXRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion MileageChargeOutRate_FirstXRate
        #region MileageChargeOutRate_Rate
        private decimal _MileageChargeOutRate_Rate;
        public decimal MileageChargeOutRate_Rate
        {
            get
            {
                return _MileageChargeOutRate_Rate;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_Rate, value))
                {
                    _MileageChargeOutRate_Rate = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion MileageChargeOutRate_Rate

        #endregion MileageChargeOutRate_X

        #region MileageCostRate_X
        private string _MileageCostRate_Description;
        [DatabaseFieldName("MileageCostRate_Description")]
        public string MileageCostRate_Description
        {
            get
            {
                return _MileageCostRate_Description;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_Description, value))
                {
                    _MileageCostRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region MileageCostRate_FirstX
        private decimal _MileageCostRate_FirstX;
        public decimal MileageCostRate_FirstX
        {
            get
            {
                return _MileageCostRate_FirstX;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_FirstX, value))
                {
                    _MileageCostRate_FirstX = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion MileageCostRate_FirstX
        #region MileageCostRate_FirstXRate
        private decimal _MileageCostRate_FirstXRate;
        public decimal MileageCostRate_FirstXRate
        {
            get
            {
                return _MileageCostRate_FirstXRate;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_FirstXRate, value))
                {
                    _MileageCostRate_FirstXRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion MileageCostRate_FirstXRate
        #region MileageCostRate_Rate
        private decimal _MileageCostRate_Rate;
        public decimal MileageCostRate_Rate
        {
            get
            {
                return _MileageCostRate_Rate;
            }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_Rate, value))
                {
                    _MileageCostRate_Rate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion MileageCostRate_Rate
        #endregion MileageCostRate_X



        #region Work - FirstX/Rate props
        public DateTime ChargeOutRate_FirstXAsHours
        {
            get
            {
                // Shows the decimal allowance as a time of day on 1 January 1900, with the
                // remainder × 60 rounded to the nearest minute, so 1.5 gives 01:30. The DateTime
                // constructor accepts hours 0 to 23 only.
                int Hours = Convert.ToInt32(Math.Floor(ChargeOutRate_FirstX));
                int Minutes = Convert.ToInt32((ChargeOutRate_FirstX - Hours) * 60);

                return new DateTime(1900, 1, 1, Hours, Minutes, 0);

            }
            set
            {
                // Converts hour + minute/60 without rounding, so 02:20 stores 2.3333…. The value
                // is assigned through the property, so its change check, RecalcTax and
                // notification run.
                ChargeOutRate_FirstX = Convert.ToDecimal(value.Hour) + (Convert.ToDecimal(value.Minute) / 60);
            }
        }
        public DateTime CostRate_FirstXAsHours
        {
            get
            {
                // Gives the same 1900 time-of-day view of the cost-side allowance, so 2.25 shows
                // as 02:15.
                int Hours = Convert.ToInt32(Math.Floor(CostRate_FirstX));
                int Minutes = Convert.ToInt32((CostRate_FirstX - Hours) * 60);

                return new DateTime(1900, 1, 1, Hours, Minutes, 0);

            }
            set
            {
                // Assigned through CostRate_FirstX, so the setter's change check and notification
                // run.
                CostRate_FirstX = Convert.ToDecimal(value.Hour) + (Convert.ToDecimal(value.Minute) / 60);
            }
        }
        #endregion Work - FirstX/Rate props
        #region Travel - FirstX/Rate props
        public DateTime TravelChargeOutRate_FirstXAsHours
        {
            get
            {
                // Reads through the property, so while TravelAtWorkRates is set this shows the
                // work allowance.
                int Hours = Convert.ToInt32(Math.Floor(TravelChargeOutRate_FirstX));
                int Minutes = Convert.ToInt32((TravelChargeOutRate_FirstX - Hours) * 60);

                return new DateTime(1900, 1, 1, Hours, Minutes, 0);

            }
            set
            {
                // Writes the travel allowance field even while the getter is showing the work
                // allowance.
                TravelChargeOutRate_FirstX = Convert.ToDecimal(value.Hour) + (Convert.ToDecimal(value.Minute) / 60);
            }
        }

        public DateTime TravelCostRate_FirstXAsHours
        {
            get
            {
                // Reads through the property, so while TravelAtWorkRates is set this shows the
                // work cost allowance.
                int Hours = Convert.ToInt32(Math.Floor(TravelCostRate_FirstX));
                int Minutes = Convert.ToInt32((TravelCostRate_FirstX - Hours) * 60);

                return new DateTime(1900, 1, 1, Hours, Minutes, 0);

            }
            set
            {
                TravelCostRate_FirstX = Convert.ToDecimal(value.Hour) + (Convert.ToDecimal(value.Minute) / 60);
            }
        }

        #endregion Travel - FirstX/Rate props

        #region ContactCompany
        private TCompany _ContactCompany = null;
        [GarroraCacheFlag()]
        public bool ContactCompany_CACHED = false;
        public TCompany ContactCompany
        {
            get
            {
                if (!ContactCompany_CACHED)
                {
                    // The company is read with any read option when ContactCompanyID is positive,
                    // otherwise it is null. The result is cached until the ID changes.
                    if (ContactCompanyID > 0)
                    {
                        _ContactCompany = new TCompany(ContactCompanyID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    else
                    {
                        _ContactCompany = null;
                    }
                    ContactCompany_CACHED = true;
                }
                return _ContactCompany;
            }
        }

        public int ContactCompanyID
        {
            get
            {
                return _ContactCompanyID;
            }
            set
            {
                if (propertyChangeChecks(this, _ContactCompanyID, value))
                {
                    _ContactCompanyID = value;
                    // Drops the cached company and its flag so that the next read loads the new
                    // ID.
                    _ContactCompany = null;
                    ContactCompany_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion ContactCompany

        #region Quantity, Price and Markup
        public int UnitOfSale
        {
            get
            {
                // A stored value of zero or below reads as 1, so the divisions by UnitOfSale in
                // Total and CostTotal never divide by zero.
                if (_UnitOfSale <= 0)
                {
                    return 1;
                }
                return _UnitOfSale;
            }
            set
            {
                // Non-positive input is raised to 1 before the change check, so setting 0 on an
                // item already at 1 counts as no change.
                if (value <= 0)
                {
                    value = 1;
                }
                if (propertyChangeChecks(this, _UnitOfSale, value))
                {
                    _UnitOfSale = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal Quantity
        {
            get
            {
                return _Quantity;
            }
            set
            {
                if (propertyChangeChecks(this, _Quantity, value))
                {
                    // Quantity only feeds material and misc formulas; time totals ignore it.
                    _Quantity = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal Price
        {
            get
            {
                return _Price;
            }
            set
            {
                if (propertyChangeChecks(this, _Price, value))
                {
                    _Price = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal DiscountAmount
        {
            get
            {
                // A negative markup is read as a discount on the unit price. For example, price 80
                // with markup −10 gives 8. The amount is per unit, not multiplied by quantity.
                if (Markup < 0)
                {
                    return Rounding.Round(Price * -1 * Markup / 100);
                }
                return 0;
            }
        }

        public decimal MarkupAmount
        {
            get
            {
                // A positive markup gives a per-unit surcharge. For example, price 80 with markup
                // 25 gives 20. It is zero for zero or negative markups.
                if (Markup > 0)
                {
                    return Rounding.Round(Price * Markup / 100);
                }
                return 0;
            }
        }

        public decimal Markup
        {
            get
            {
                return _Markup;
            }
            set
            {
                if (propertyChangeChecks(this, _Markup, value))
                {
                    _Markup = value;
                    // For time items the charge-out rate is rebuilt from the markup as cost × (1 +
                    // markup/100), rounded to two places. For example, cost 40 with markup 50
                    // gives 60.00. It is written to the field directly so the rate setter does not
                    // recompute the markup.
                    if (ItemType == eItemType.Time)
                    {
                        _ChargeOutRate_Rate = Rounding.Round(CostRate_Rate + CostRate_Rate * Markup / 100, 2);
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion Quantity, Price and Markup

        #region Type and Order
        public eItemType ItemType
        {
            get
            {
                return _ItemType;
            }
            set
            {
                if (propertyChangeChecks(this, _ItemType, value))
                {
                    // Changing the type clears no cache. UpdateSpecific stores it as text, and
                    // LoadDataSpecific maps that text back.
                    _ItemType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal ItemOrder
        {
            get
            {
                return _ItemOrder;
            }
            set
            {
                if (propertyChangeChecks(this, _ItemOrder, value))
                {
                    _ItemOrder = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Writes the field directly, skipping the propertyChangeChecks and afterPropertyChanged
        /// calls that the ItemOrder setter makes.
        /// </summary>
        public void SetItemOrder(decimal value)
        {
            _ItemOrder = value;
        }

        public decimal? ItemGroupQty
        {
            get
            {
                if (ItemGroup == null)
                {
                    return null;
                }
                // Returns null when no group resolves, so callers can tell "no group" apart from a
                // group quantity of zero.
                return ItemGroup.Qty;
            }
        }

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
                // Combines the two orders into one sort key: group 3 with item order 12 gives
                // 30012, and an ungrouped item 12 gives 12. Groups stay in sequence while item
                // orders stay below 10000.
                return ItemGroupOrder * 10000 + ItemOrder;
            }
        }
        #endregion Type and Order

        #region Project
        public int ProjectID
        {
            get
            {
                return _ProjectID;
            }
            set
            {
                if (propertyChangeChecks(this, _ProjectID, value))
                {
                    // Resets the cached project and its flag so that Project reloads the new ID,
                    // unless the parent object is itself a TProject.
                    _ProjectID = value;
                    _Project = null;
                    Project_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ParentID
        {
            get
            {
                return ProjectID;
            }
            set
            {
                // Goes through the ProjectID setter, so its change check and cache reset apply.
                ProjectID = value;
            }
        }
        #endregion Project

        #region TJobCostingItem - CostTotal

        public decimal CostTotal
        {

            get
            {
                // The purchase order cost takes priority when enabled and present. That path
                // returns before the group quantity below is applied.
                if (CostFromPOItems && POItems.Count > 0)
                {
                    return POItemsTotalInQuoteCurrency;
                }
                decimal costtot = 0;

                switch (ItemType)
                {
                    case eItemType.Material:
                        // Material cost is quantity / unit of sale × cost each. For example, 10
                        // units sold in fours at 6 gives 15. Time sums the work, travel and
                        // mileage cost totals, misc uses quantity × cost each, and other types
                        // cost 0.
                        costtot = Quantity / UnitOfSale * _CostEach;
                        break;
                    case eItemType.Time:
                        costtot = WorkCostTotal + TravelCostTotal + MileageCostTotal;
                        break;
                    case eItemType.Misc:
                        costtot = Quantity * _CostEach;
                        break;
                }

                TItemGroup itemGroup = null;
                // When a parent is set, it is treated as IHasGroupedItems and searched for a group
                // with this item's GroupID.
                if (ParentObject != null)
                {
                    itemGroup = ((IHasGroupedItems)ParentObject).ItemGroups.Find(o => o.ID == GroupID);
                }

                if (itemGroup != null)
                {
                    // A matching group multiplies the cost by the group quantity. For example, 15
                    // in a group of quantity 2 gives 30, which is then rounded.
                    return Rounding.Round(costtot * itemGroup.Qty);
                }

                return Rounding.Round(costtot);
            }
        }

        #endregion TJobCostingItem - CostTotal

        #region Invoicing & AccountingQuantity

		/// <summary>
		/// Returns the total of Purchase Order Items in the Quote currency where possible,
		/// else returns the total stored.
		/// </summary>
		public decimal POItemsTotalInQuoteCurrency
		{
			get
			{
				decimal total = 0;

				decimal extRate;
				extRate = 1;
				// Uses the quote's exchange rate when a quote is linked; with no quote, or a zero
				// rate, it uses 1.
				if (Quote != null)
				{
					extRate = Quote.ExchangeRate;
				}

				if (extRate == 0)
				{
					extRate = 1;
				}

				foreach (TPurchaseOrderItem poi in POItems)
				{
					// Each item's stored total is divided by its order's rate and multiplied by
					// the quote rate. For example, 300 at order rate 1.2 with quote rate 1 gives
					// 250. Items whose order is missing or whose order rate is zero add nothing.
					if (poi.PurchaseOrder != null && poi.PurchaseOrder.ExchangeRate != 0)
					{
						total = total + (poi.TotalStored / poi.PurchaseOrder.ExchangeRate * extRate);
					}
					else
					{
						total = total + 0;
					}
				}
				total = Rounding.Round(total, 2);
				return total;
			}
		}

		public decimal Total
		{

			get
			{
				decimal total = 0;
				switch (ItemType)
				{
					case eItemType.Material:
						// Material sells at quantity / unit of sale × price, plus the markup
						// percentage of that amount. For example, 10 units in fours at 8 gives 20,
						// and 25% markup makes it 25. A negative markup reduces it.
						total = Quantity / UnitOfSale * _Price;
                        decimal markup = (total / 100) * _Markup;
                        total += markup;
						break;
					case eItemType.Time:
						// Time is the sum of the three tiered charges; misc is quantity × price
						// with no markup.
						total = WorkTotal + TravelTotal + MileageTotal;
						break;
					case eItemType.Misc:
						total = Quantity * _Price;
						break;
				}

				TItemGroup itemGroup = null;
				if (ParentObject != null)
				{
					itemGroup = ((IHasGroupedItems)ParentObject).ItemGroups.Find(o => o.ID == GroupID);
				}

				if (itemGroup != null)
				{
					// As with CostTotal, a matching parent group multiplies the line before the
					// final rounding.
					return Rounding.Round(total * itemGroup.Qty);
				}

				return Rounding.Round(total);


			}
		}
		#endregion Invoicing & AccountingQuantity

		#region Lifecycle: New, Clone, Delete, Undelete

		/// <summary>
		/// An ID of -1 means a new, unsaved item; only IDs above zero trigger a database read. The
		/// parent overload sets ParentObject after that constructor has run.
		/// </summary>
		public TJobCostingItem() : this(-1) { }

		public TJobCostingItem(TBase parentBaseObject) : this(-1)
		{
			ParentObject = parentBaseObject;
		}

		/// <summary>
		/// Defaults to a read that includes archived rows, so items archived by DeleteMethod can
		/// still be opened by ID.
		/// </summary>
		public TJobCostingItem(int ItemID) : this(ItemID, eReadOptions.Archived) { }
        public TJobCostingItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
            _databaseTableName = DatabaseTableName;
            if (ItemID > 0)
			{
				ReadDatabase();
			}
		}

		public TJobCostingItem CloneShallow()
		{
			// MemberwiseClone copies every field, including the cache flags and the cached lists
			// and objects, so the clone shares those references with the original.
			return (TJobCostingItem)MemberwiseClone();
		}
		#endregion Lifecycle: New, Clone, Delete, Undelete

		#region Delete

		/// <summary>
		/// These hide the base methods and simply forward to them. With DeleteMethod set to
		/// Archive, the base performs an archive.
		/// </summary>
		public new void Delete()
        {
            base.Delete();
        }

        public new void Undelete()
        {
            base.Undelete();
        }
		#endregion Delete



		#region GetList
		public static List<TJobCostingItem> GetList()
		{
			return GetList(null, eItemType.All);
		}

		public static List<TJobCostingItem> GetList(TBase project)
		{
			return GetList(project, eItemType.All);
		}

		/// <summary>
		/// Loads the items of one project, or every item when project is null. Each row gets the
		/// project as its parent object, so Project and the group lookups use it. Filtering by item
		/// type happens in memory after all rows are read.
		/// </summary>
		public static List<TJobCostingItem> GetList(TBase project, eItemType type)
		{
			TJobCostingItem obj = new TJobCostingItem(project);
			List<TJobCostingItem> objList = new List<TJobCostingItem>();
			TSuperBase.DbContainer db = null;
			// A limit of -1 means no cap, because the break below requires a limit of zero or
			// more.
			int MaxRecordsToFetch = -1;
			try
			{
				string sql;
				if (project == null)
				{
					sql = "select * from {0} ";
                    sql = Sql.Format(sql, DatabaseTableName);
				}
				else
				{
                    sql = "select * from {0} where projectid = {1} {!dad} ";
					sql = Sql.Format(sql, DatabaseTableName, project.ID);
				}
				// GetListEnd in the finally block runs even when reading or loading a row throws.
				db = TSuperBase.GetListStart(sql, null);
				// keep track of how many records we have fetched
				// so that we don't exceed the maximum limit
				int CurrentRecord = 0;
				while (db.dataReader.Read())
				{
					CurrentRecord++;
					obj = new TJobCostingItem(project);
					obj.LoadData(db.dataReader);
					if (project != null)
					{
						obj.ParentObject = project;
					}
					objList.Add(obj);
					if (CurrentRecord >= MaxRecordsToFetch && MaxRecordsToFetch >= 0)
					{
						break;
					}
				}
				if (type != eItemType.All)
				{
					objList = objList.FindAll(o => o.ItemType == type);
				}
			}
			finally
			{
				TSuperBase.GetListEnd(db);
			}
			return objList;
		}

		/// <summary>
		/// Selects items by productallocationID. No parent object is set, so Project falls back to
		/// ProjectID and Total and CostTotal apply no group quantity.
		/// </summary>
		public static List<TJobCostingItem> GetListForPA(int productAllocationID)
		{
			TJobCostingItem obj = new TJobCostingItem();
			List<TJobCostingItem> objList = new List<TJobCostingItem>();
			TSuperBase.DbContainer db = null;
			int MaxRecordsToFetch = -1;
			try
			{
				string sql;
				
					sql = "select * from {0} where productallocationID = {1} {!dad} ";
					sql = Sql.Format(sql, DatabaseTableName, productAllocationID);

				db = TSuperBase.GetListStart(sql, null);
				// keep track of how many records we have fetched
				// so that we don't exceed the maximum limit
				int CurrentRecord = 0;
				while (db.dataReader.Read())
				{
					CurrentRecord++;
					obj = new TJobCostingItem();
					obj.LoadData(db.dataReader);
					
					objList.Add(obj);
					if (CurrentRecord >= MaxRecordsToFetch && MaxRecordsToFetch >= 0)
					{
						break;
					}
				}

			}
			finally
			{
				TSuperBase.GetListEnd(db);
			}

			return objList;
		}

		#endregion GetList

		#region Update
		// Delete method is "archive" because we need to store items
		// and link them with quotes, even when they are marked as deleted
		// Also deleted (removed) items need to be linked with jobs so Archive option is needed here as well.
		protected override eDeleteMethod DeleteMethod()
		{
			// Items are archived instead of removed, so links to quotes and jobs still resolve
			// after deletion.
			return eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			int vNum = VersionNumber;
			ArrayList cols = new ArrayList();

			// The row is written only when something changed or a draft is requested. Quote links
			// are handled afterwards in either case.
			if (SomethingChanged || isDraft)
			{
				int savedID;
				string typestr;
				// The enum is saved as text that LoadDataSpecific maps back; any other type is
				// saved as UNKNOWN.
				switch (ItemType)
				{
					case eItemType.Time:
						typestr = "TIME";
						break;
					case eItemType.Material:
						typestr = "MATERIAL";
						break;
					case eItemType.Misc:
						typestr = "MISC";
						break;
					default:
						typestr = "UNKNOWN";
						break;
				}

				#region TJobCostingItem
				cols.Add(new columnInfo("ProductID", ProductID));
				cols.Add(new columnInfo("LocationID", LocationID));
				cols.Add(new columnInfo("ProjectID", ProjectID));
				cols.Add(new columnInfo("Quantity", Quantity));
				cols.Add(new columnInfo("UnitOfSale", UnitOfSale));
				cols.Add(new columnInfo("Price", Price));
				cols.Add(new columnInfo("Markup", Markup));
				cols.Add(new columnInfo("StartTime", StartTime));
				cols.Add(new columnInfo("EndTime", EndTime));
				cols.Add(new columnInfo("WorkRate", WorkRate));
				cols.Add(new columnInfo("WorkCostRate", WorkCostRate));
				cols.Add(new columnInfo("TravelTime", TravelTimeDecimal));
				cols.Add(new columnInfo("TravelRate", TravelRate));
				cols.Add(new columnInfo("TravelCostRate", TravelCostRate));
				cols.Add(new columnInfo("Mileage", Mileage));
				cols.Add(new columnInfo("MileageRate", MileageRate));
				cols.Add(new columnInfo("MileageCostRate", MileageCostRate));
				cols.Add(new columnInfo("ChargeOutRate_Description", ChargeOutRate_Description));
				cols.Add(new columnInfo("ChargeOutRate_FirstX", ChargeOutRate_FirstX));
				cols.Add(new columnInfo("ChargeOutRate_FirstXRate", ChargeOutRate_FirstXRate));
				cols.Add(new columnInfo("ChargeOutRate_Rate", ChargeOutRate_Rate));
				cols.Add(new columnInfo("CostRate_Description", CostRate_Description));
				cols.Add(new columnInfo("CostRate_FirstX", CostRate_FirstX));
				cols.Add(new columnInfo("CostRate_FirstXRate", CostRate_FirstXRate));
				cols.Add(new columnInfo("CostRate_Rate", CostRate_Rate));
				cols.Add(new columnInfo("TravelChargeOutRate_Description", TravelChargeOutRate_Description));
				cols.Add(new columnInfo("TravelChargeOutRate_FirstX", TravelChargeOutRate_FirstX));
				cols.Add(new columnInfo("TravelChargeOutRate_FirstXRate", TravelChargeOutRate_FirstXRate));
				cols.Add(new columnInfo("TravelChargeOutRate_Rate", TravelChargeOutRate_Rate));
				cols.Add(new columnInfo("TravelCostRate_Description", TravelCostRate_Description));
				cols.Add(new columnInfo("TravelCostRate_FirstX", TravelCostRate_FirstX));
				cols.Add(new columnInfo("TravelCostRate_FirstXRate", TravelCostRate_FirstXRate));
				cols.Add(new columnInfo("TravelCostRate_Rate", TravelCostRate_Rate));
				cols.Add(new columnInfo("TravelAtWorkRates", TravelAtWorkRates));
				cols.Add(new columnInfo("MileageChargeOutRate_Description", MileageChargeOutRate_Description));
				cols.Add(new columnInfo("MileageChargeOutRate_FirstX", MileageChargeOutRate_FirstX));
				cols.Add(new columnInfo("MileageChargeOutRate_FirstXRate", MileageChargeOutRate_FirstXRate));
				cols.Add(new columnInfo("MileageChargeOutRate_Rate", MileageChargeOutRate_Rate));
				cols.Add(new columnInfo("MileageCostRate_Description", MileageCostRate_Description));
				cols.Add(new columnInfo("MileageCostRate_FirstX", MileageCostRate_FirstX));
				cols.Add(new columnInfo("MileageCostRate_FirstXRate", MileageCostRate_FirstXRate));
				cols.Add(new columnInfo("MileageCostRate_Rate", MileageCostRate_Rate));

				cols.Add(new columnInfo("ItemOrder", ItemOrder));
				cols.Add(new columnInfo("ItemType", typestr));
				cols.Add(new columnInfo("ItemDate", ItemDate));
				cols.Add(new columnInfo("ContactID", ContactID));
				cols.Add(new columnInfo("PartRef", PartRef));
				// Description goes to the Description_HTML column, the column LoadDataSpecific
				// reads it back from.
				cols.Add(new columnInfo("Description_HTML", Description));
				cols.Add(new columnInfo("Description_PlainText", Description_PlainText));
				cols.Add(new columnInfo("Description_Formatted", Description_Formatted));
				cols.Add(new columnInfo("CostEach", CostEach));
				cols.Add(new columnInfo("CostRate", CostRate));
				// CostTotal and Total are computed at save time and stored as snapshots of the
				// current rates, links and group quantity.
				cols.Add(new columnInfo("CostTotal", CostTotal));
				cols.Add(new columnInfo("TaxCodeID", TaxCodeID));
				cols.Add(new columnInfo("v3Total", v3Total));
				cols.Add(new columnInfo("Total", Total));
				cols.Add(new columnInfo("ContactCompanyID", ContactCompanyID));
				cols.Add(new columnInfo("CostFromPOItem", CostFromPOItems));
				cols.Add(new columnInfo("StatusClassificationID", StatusClassificationID));
				cols.Add(new columnInfo("HoursDurationDecimal", HoursDurationDecimal));
                cols.Add(new columnInfo("OutwardTravelStartTime", OutwardTravelStartTime));
                cols.Add(new columnInfo("OutwardTravelEndTime", OutwardTravelEndTime));
                cols.Add(new columnInfo("ReturnTravelStartTime", ReturnTravelStartTime));
                cols.Add(new columnInfo("ReturnTravelEndTime", ReturnTravelEndTime));
                cols.Add(new columnInfo("OutwardTravelDate", OutwardTravelDate));
                cols.Add(new columnInfo("ReturnTravelDate", ReturnTravelDate));
                cols.Add(new columnInfo("SupplierID", SupplierID));
                cols.Add(new columnInfo("GroupID", GroupID));

                // DoUpdate returns the saved ID and updates the version number through the ref
                // argument. Both are copied back so later saves use them.
                savedID = DoUpdate(cols, ref vNum, isDraft);


				VersionNumber = vNum;
				ID = savedID;
				#endregion TJobCostingItem
			}

			#region QuoteItemLinkers
			if (_QuoteItemJCItemLinkers_IncludingDeleted != null)
			{
				foreach (TLinker item in _QuoteItemJCItemLinkers_IncludingDeleted)
				{
					// Changed links that are not marked deleted are added first if they have no ID
					// yet, then updated. The empty catch means a failed link update does not stop
					// the rest of the save.
					if (item.SomethingChangedDeep && !item.InMemoryDeleted)
					{
						if (item.ID <= 0)
						{
							item.Add(false);
						}
						try
						{
							item.Update();
						}
						catch
						{
						}
					}
					// Links that exist in the database but are marked deleted in memory are
					// deleted here. This is why the list keeps deleted links.
					if (item.ID > 0 && item.InMemoryDeleted)
					{
						item.Delete();
					}
				}
			}
			#endregion 
		}
		#endregion Update

		#region Populate

		protected override void ReadDatabase()
		{
			// Reads the single row for this ID; if no row is returned, the fields keep their
			// defaults. The reader and the connection are closed in the finally block whether or
			// not loading succeeds.
			DbDataReader dr = ReadDbRow();
			if (dr != null)
			{
				try
				{
					if (dr.Read())
					{
						LoadData(dr);
					}
				}
				finally
				{
					dr.Close();
					CloseConnection();
				}
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			string itemType = "";
			// Fields are filled in order. If a column is missing, IndexOutOfRangeException goes to
			// MissingColumnError, and every field after that column keeps its prior value.
			try
			{
				_ProjectID = AssignValue(_ProjectID, dr["ProjectID"]);
				_LocationID = AssignValue(_LocationID, dr["LocationID"]);
				
				_ContactID = AssignValue(_ContactID, dr["ContactID"]);
				_Quantity = AssignValue(_Quantity, dr["Quantity"]);
				_Price = AssignValue(_Price, dr["Price"]);
				_Markup = AssignValue(_Markup, dr["Markup"]);
				_UnitOfSale = AssignValue(_UnitOfSale, dr["UnitOfSale"]);
				// A stored unit of sale of zero or below is normalised to 1, matching the
				// property's rule.
				if (_UnitOfSale <= 0)
				{
					_UnitOfSale = 1;
				}
				_ProductID = AssignValue(_ProductID, dr["ProductID"]);
				_Total = AssignValue(_Total, dr["Total"]);
				_PartRef = AssignValue(_PartRef, dr["PartRef"]);
				_Description = AssignValue(_Description, dr["Description_HTML"]);
                _Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
				_WorkRate = AssignValue(_WorkRate, dr["WorkRate"]);
				_WorkCostRate = AssignValue(_WorkCostRate, dr["WorkCostRate"]);
				_StartTime = AssignValue(_StartTime, dr["StartTime"]);
				_EndTime = AssignValue(_EndTime, dr["EndTime"]);
				_TravelTime = AssignValue(_TravelTime, dr["TravelTime"]);
				_TravelRate = AssignValue(_TravelRate, dr["TravelRate"]);
				_TravelCostRate = AssignValue(_TravelCostRate, dr["TravelCostRate"]);
				_Mileage = AssignValue(_Mileage, dr["Mileage"]);
				_MileageRate = AssignValue(_MileageRate, dr["MileageRate"]);
				_MileageCostRate = AssignValue(_MileageCostRate, dr["MileageCostRate"]);
				_CostEach = AssignValue(_CostEach, dr["CostEach"]);
				_CostRate = AssignValue(_CostRate, dr["CostRate"]);
				_CostTotal = AssignValue(_CostTotal, dr["CostTotal"]);
				_ChargeOutRate_Description = AssignValue(_ChargeOutRate_Description, dr["ChargeOutRate_Description"]);
				_ChargeOutRate_FirstX = AssignValue(_ChargeOutRate_FirstX, dr["ChargeOutRate_FirstX"]);
				_ChargeOutRate_FirstXRate = AssignValue(_ChargeOutRate_FirstXRate, dr["ChargeOutRate_FirstXRate"]);
				_ChargeOutRate_Rate = AssignValue(_ChargeOutRate_Rate, dr["ChargeOutRate_Rate"]);
				_CostRate_Description = AssignValue(_CostRate_Description, dr["CostRate_Description"]);
				_CostRate_FirstX = AssignValue(_CostRate_FirstX, dr["CostRate_FirstX"]);
				_CostRate_FirstXRate = AssignValue(_CostRate_FirstXRate, dr["CostRate_FirstXRate"]);
				_CostRate_Rate = AssignValue(_CostRate_Rate, dr["CostRate_Rate"]);
				_TravelChargeOutRate_Description = AssignValue(_TravelChargeOutRate_Description, dr["TravelChargeOutRate_Description"]);
				_TravelChargeOutRate_FirstX = AssignValue(_TravelChargeOutRate_FirstX, dr["TravelChargeOutRate_FirstX"]);
				_TravelChargeOutRate_FirstXRate = AssignValue(_TravelChargeOutRate_FirstXRate, dr["TravelChargeOutRate_FirstXRate"]);
				_TravelChargeOutRate_Rate = AssignValue(_TravelChargeOutRate_Rate, dr["TravelChargeOutRate_Rate"]);
				_TravelCostRate_Description = AssignValue(_TravelCostRate_Description, dr["TravelCostRate_Description"]);
				_TravelCostRate_FirstX = AssignValue(_TravelCostRate_FirstX, dr["TravelCostRate_FirstX"]);
				_TravelCostRate_FirstXRate = AssignValue(_TravelCostRate_FirstXRate, dr["TravelCostRate_FirstXRate"]);
				_TravelCostRate_Rate = AssignValue(_TravelCostRate_Rate, dr["TravelCostRate_Rate"]);
				_TravelAtWorkRates = AssignValue(_TravelAtWorkRates, dr["TravelAtWorkRates"]);
				_MileageChargeOutRate_Description = AssignValue(_MileageChargeOutRate_Description, dr["MileageChargeOutRate_Description"]);
				_MileageChargeOutRate_FirstX = AssignValue(_MileageChargeOutRate_FirstX, dr["MileageChargeOutRate_FirstX"]);
				_MileageChargeOutRate_FirstXRate = AssignValue(_MileageChargeOutRate_FirstXRate, dr["MileageChargeOutRate_FirstXRate"]);
				_MileageChargeOutRate_Rate = AssignValue(_MileageChargeOutRate_Rate, dr["MileageChargeOutRate_Rate"]);
				_MileageCostRate_Description = AssignValue(_MileageCostRate_Description, dr["MileageCostRate_Description"]);
				_MileageCostRate_FirstX = AssignValue(_MileageCostRate_FirstX, dr["MileageCostRate_FirstX"]);
				_MileageCostRate_FirstXRate = AssignValue(_MileageCostRate_FirstXRate, dr["MileageCostRate_FirstXRate"]);
				_MileageCostRate_Rate = AssignValue(_MileageCostRate_Rate, dr["MileageCostRate_Rate"]);
				_TaxCodeID = AssignValue(_TaxCodeID, dr["TaxCodeID"]);
				_v3Total = AssignValue(_v3Total, dr["v3Total"]);
				_ItemOrder = AssignValue(_ItemOrder, dr["ItemOrder"]);
				_ItemDate = AssignValue(_ItemDate, dr["ItemDate"]);
				_CostFromPOItem = AssignValue(_CostFromPOItem, dr["CostFromPOItem"]);
				itemType = AssignValue(itemType, dr["ItemType"]);
				// Unrecognised or empty type text loads as Unknown, which every total and cost
				// formula treats as 0.
				switch (itemType)
				{
					case "TIME":
						_ItemType = eItemType.Time;
						break;
					case "MATERIAL":
						_ItemType = eItemType.Material;
						break;
					case "MISC":
						_ItemType = eItemType.Misc;
						break;
					default:
						_ItemType = eItemType.Unknown;
						break;
				}

				_ContactCompanyID = AssignValue(_ContactCompanyID, dr["ContactCompanyID"]);
				_StatusClassificationID = AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);

				// When no stored duration exists, hours are recomputed from StartTime and EndTime.
				// Both were assigned earlier in this method, so this step must stay after them.
				if (dr["HoursDurationDecimal"] == DBNull.Value)
				{
					CalcHrsDuration();
				}
				else
				{
					_HoursDurationDecimal = AssignValue(_HoursDurationDecimal, dr["HoursDurationDecimal"]);
				}

                // The travel times go into their fields directly, so TravelTimeDecimal keeps its
                // stored TravelTime value and is not recomputed on load.
                _OutwardTravelStartTime = AssignValue(_OutwardTravelStartTime, dr["OutwardTravelStartTime"]);
                _OutwardTravelEndTime = AssignValue(_OutwardTravelEndTime, dr["OutwardTravelEndTime"]);
                _ReturnTravelStartTime = AssignValue(_ReturnTravelStartTime, dr["ReturnTravelStartTime"]);
                _ReturnTravelEndTime = AssignValue(_ReturnTravelEndTime, dr["ReturnTravelEndTime"]);

                _OutwardTravelDate = AssignValue(_OutwardTravelDate, dr["OutwardTravelDate"]);
                _ReturnTravelDate = AssignValue(_ReturnTravelDate, dr["ReturnTravelDate"]);

                _SupplierID = AssignValue(_SupplierID, dr["SupplierID"]);
                _GroupID = AssignValue(_GroupID, dr["GroupID"]);
			}
			catch (IndexOutOfRangeException exc)
			{
				MissingColumnError(DatabaseTableName, exc.Message);
			}
		}
		#endregion Populate

		#region IItem Members

		public decimal SellEachPrice_Or_ChargeoutRate
		{
			get
			{
				// Time items report the normal charge-out rate; other items report the marked-up
				// unit price.
				if (ItemType == eItemType.Time)
				{
					return ChargeOutRate_Rate;
				}

				return SellEachPrice;
			}
		}

		public decimal SellEachPrice
		{
			get
			{
				// The unit price is raised by the markup percentage. For example, 80 with 25 gives
				// 100, and a negative markup lowers it. Unit of sale is not applied here, unlike
				// in the material Total.
				return Price + Price * Markup / 100;
			}
		}

		public string SellEachPriceFormatted
		{
			get
			{
				// Returns an empty string when no project or currency is available to format with.
				if (Project != null && Project.Currency != null)
				{
					return SellEachPrice.ToString(Project.Currency.DisplayFormat);
				}
				else
				{
					return "";
				}
			}
		}

		public string TotalFormatted
		{
			get
			{
				// Formats Total with the project currency's display format, or returns an empty
				// string when none is available.
				if (Project != null && Project.Currency != null)
				{
					return Total.ToString(Project.Currency.DisplayFormat);
				}
				else
				{
					return "";
				}
			}
		}

		public decimal SellPriceTotal
		{
			get
			{
				// Quantity × unit sell price, with no unit of sale division and no group quantity.
				return Quantity * SellEachPrice;
			}
		}

		public override TBase Root
		{
			get
			{
				// The root is the nearest TProject ancestor, found through FindRoot.
				return FindRoot(typeof(TProject));
			}
		}

		/// <summary>
		/// Implemented to return if any of the objects state has changed and needs to be written
		/// back to the database.
		/// </summary>
		public override bool SomethingChangedDeep
		{
			get
			{
				// True when the item changed, or when any quote link already loaded reports a
				// change. Links that have never been loaded are not checked.
				bool somethingChangedDeep = false;
				if (SomethingChanged)
				{
					somethingChangedDeep = true;
				}
				// Check any items stored
				else if (_QuoteItemJCItemLinkers_IncludingDeleted != null)
				{
					foreach (TLinker qItem in _QuoteItemJCItemLinkers_IncludingDeleted)
					{
						if (qItem.SomethingChangedDeep)
						{
							somethingChangedDeep = true;
							break;
						}
					}
				}
				return somethingChangedDeep;
			}
		}
		#endregion



        public override void Add()
        {
            // The parameterless Add creates a draft. Default values are applied after base.Add
            // returns.
            base.Add(true);

            SetDefaultValues();
        }

        public override void Add(bool CreateDraft)
        {
            // Default values are applied after the base Add in both overloads.
            base.Add(CreateDraft);

            SetDefaultValues();
        }

        private void SetDefaultValues()
        {
            // Sets a new item to today's date and quantity 1, takes the purchase-order cost flag
            // from settings through its property, and takes the work times from settings into the
            // fields directly. Because the direct assignment skips the time setters,
            // CalcHrsDuration is called once at the end, giving for example 8.5 for 08:30 to
            // 17:00.
            _ItemDate = DateTime.Today;
            _Quantity = 1;
            CostFromPOItems = Settings.Purchasing.UsePOCost;

            _EndTime = Settings.WorkHours.DefaultEndTime;
            _StartTime = Settings.WorkHours.DefaultStartTime;

            CalcHrsDuration();
        }

    }
}
