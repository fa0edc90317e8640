/*
 * Models one line of a quote: a material, a miscellaneous charge, or a time entry priced from work
 * hours, travel time and mileage, each billed through tiered charge-out and cost rates. Most
 * setters pass through propertyChangeChecks and afterPropertyChanged. Most setters of values that
 * feed the sell total also call RecalcTax, so the stored tax follows Total. Related records are
 * loaded lazily and cached behind _CACHED flags that the matching ID setters clear. Rows come in
 * through ReadDatabase or the static GetList methods into LoadDataSpecific, which sets fields
 * directly. They go out through UpdateSpecific, which also saves the computed Total and CostTotal.
 */
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Xml.Serialization;
using Garrora.Interfaces;
using Garrora.SpellChecker;
using Garrora.Utilities;

namespace Garrora.Data
{
    /// <summary>
    /// The many small interfaces let generic list, tax, linking and grouping code handle this item
    /// without knowing its type. ParentObject ties the item to its owner. It is set by the
    /// parent-taking constructor or by GetList. When the owner is a quote or a holder of item
    /// groups, Quote, ItemGroup, Total and CostTotal read from the owner's in-memory state instead
    /// of the database.
    /// </summary>
    public class TQuoteItem : TBase, IItem, ISortableItem, ITimeItem, IAmAListType, IMaterialItem, IMiscItem, IHasProduct, IHasTaxCode, IHasCommissionRate, IIsLinkable, IHasTaxRate, IHasItemGroup, IItemHasSupplier
    {
        //fields
        private int _QuoteID;
        private int _ContactCompanyID;
        private int _ContactID;
        private decimal _Quantity;
        private decimal _Price;
        /// <summary>
        /// Percentage added on top of Price for materials. For time items it is kept in step with
        /// ChargeOutRate_Rate and CostRate_Rate: the Markup setter derives the charge-out rate, and
        /// the two rate setters derive this field directly. Writing the fields rather than the
        /// properties stops the pair from calling each other.
        /// </summary>
        private decimal _Markup;
        private decimal _Total;
        /// <summary>
        /// A stored value of zero or less is never exposed. Load, get and set all lift it to 1,
        /// because Total and CostTotal divide Quantity by it.
        /// </summary>
        private int _UnitOfSale;
        private decimal _ItemOrder;
        private eItemType _ItemType;
        private string _PartRef;
        private string _Description;
        private DateTime _ItemDate;
        private DateTime _StartTime;
        private DateTime _EndTime;
        private decimal _WorkRate;
        private decimal _WorkCostRate;
        private decimal _TravelTime;
        private decimal _Mileage;
        private decimal _CostEach;
        private decimal _CostRate;
        private decimal _CostTotal;
        /// <summary>
        /// Each rate set below is a tier with three values. FirstX is a number of units (hours or
        /// miles). FirstXRate is charged as a flat amount for those first units and is prorated
        /// when fewer units are used. Rate applies per unit beyond FirstX. The same shape repeats
        /// for work, travel and mileage, in a charge-out and a cost variant.
        /// </summary>
        private string _ChargeOutRate_Description;
        private decimal _ChargeOutRate_FirstX;
        private decimal _ChargeOutRate_FirstXRate;
        private decimal _ChargeOutRate_Rate;
        private string _CostRate_Description;
        private decimal _CostRate_FirstX;
        private decimal _CostRate_FirstXRate;
        private decimal _CostRate_Rate;
        /// <summary>
        /// When true, every TravelChargeOutRate_ and TravelCostRate_ getter returns the matching
        /// work-rate field instead of its own stored value.
        /// </summary>
        private bool _TravelAtWorkRates;
        private string _TravelChargeOutRate_Description;
        private decimal _TravelChargeOutRate_FirstX;
        private decimal _TravelChargeOutRate_FirstXRate;
        private decimal _TravelChargeOutRate_Rate;
        private string _TravelCostRate_Description;
        private decimal _TravelCostRate_FirstX;
        private decimal _TravelCostRate_FirstXRate;
        private decimal _TravelCostRate_Rate;
        private string _MileageChargeOutRate_Description;
        private decimal _MileageChargeOutRate_FirstX;
        private decimal _MileageChargeOutRate_FirstXRate;
        private decimal _MileageChargeOutRate_Rate;
        private string _MileageCostRate_Description;
        private decimal _MileageCostRate_FirstX;
        private decimal _MileageCostRate_FirstXRate;
        private decimal _MileageCostRate_Rate;
        /// <summary>
        /// When true and at least one linked purchase order item exists, CostTotal returns the
        /// purchase order total instead of computing cost from this item's own cost fields.
        /// </summary>
        private bool _CostFromPOItem;
        private int _ProductID;
        private int _LocationID;
        private decimal _v3Total;
        private int _TaxCodeID;
        private decimal _TaxRate;
        private decimal _TaxAmount;
        /// <summary>
        /// Tax kept to six decimal places next to the two-place TaxAmount. Both are written
        /// together by RecalcTax and saved as separate columns.
        /// </summary>
        private decimal _TaxAmountNotRounded;
        private decimal _CommissionRate;
        private bool _IsActive;
        private DateTime _OutwardTravelDate;
        private DateTime _ReturnTravelDate;
        private int _GroupID;
        private int _SupplierID;
        
        /// <summary>
        /// Each related object below pairs a backing field with a _CACHED flag. The getter loads
        /// the object once while the flag is false and then sets the flag. The matching ID setter
        /// clears the flag. Some flags are public fields, so other code can clear them as well.
        /// </summary>
        private TCompany _Supplier;
        [GarroraCacheFlag]
        public bool Supplier_CACHED;
        private TItemGroup _ItemGroup;
        [GarroraCacheFlag]
        public bool ItemGroup_CACHED;
        private int _StatusClassificationID;
        [GarroraCacheFlag]
        private bool StatusClassification_CACHED;
        private TClassification _StatusClassification;
        private TProductLocation _PreferredLocation;
        [GarroraCacheFlag]
        public bool PreferredLocation_CACHED;
        private List<TPurchaseOrderItem> _POItems;
        [GarroraCacheFlag]
        public bool POItems_CACHED;
        private TContact _Contact;
        [GarroraCacheFlag]
        public bool Contact_CACHED;
        private TCompany _ContactCompany;
        [GarroraCacheFlag]
        public bool ContactCompany_CACHED;
        private string _Description_PlainText;
        [GarroraCacheFlag]
        private bool Description_PlainText_CACHED;
        private string _Description_Formatted;
        private TQuote _Quote;
        [GarroraCacheFlag]
        public bool Quote_CACHED;
        private TProduct _Product;
        [GarroraCacheFlag]
        public bool Product_CACHED;
        private TTaxCode _TaxCode;
        [GarroraCacheFlag]
        public bool TaxCode_CACHED;
        /// <summary>
        /// Work hours as a decimal. CalcHrsDuration derives it from StartTime and EndTime. It can
        /// also be loaded from the row or set through HoursDurationDecimal and
        /// HoursDurationDateTime.
        /// </summary>
        private decimal _HoursDurationDecimal;
        /// <summary>
        /// All four travel times start at today's midnight. CalcTravelTimeFromOutwardAndReturn
        /// treats equal times as a same-day leg of zero length, so untouched defaults give a travel
        /// time of 0.
        /// </summary>
        private DateTime _OutwardTravelStartTime = DateTime.Today.Date;
        private DateTime _OutwardTravelEndTime = DateTime.Today.Date;
        private DateTime _ReturnTravelStartTime = DateTime.Today.Date;
        private DateTime _ReturnTravelEndTime = DateTime.Today.Date;

        /// <summary>
        /// Stays true except while AddForRemote or AddWithoutDefaults is running. Add and Add(bool)
        /// consult it before calling SetDefaultValues.
        /// </summary>
        private bool _addDefaultValues = true;

        /// <summary>
        /// Both overrides return the static values read from TConst.ObjectMetadata for this type.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return TQuoteItem.FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return TQuoteItem.DatabaseTableName; }
        }

        /// <summary>
        /// Unlike the other setters, this one calls the parameterless propertyChangeChecks, ignores
        /// its result, and raises no afterPropertyChanged.
        /// </summary>
        public decimal v3Total
        {
            get { return _v3Total; }
            set
            {
                propertyChangeChecks();
                _v3Total = value;
            }
        }

        /// <summary>
        /// The group's Qty multiplies Total. Changing the group therefore clears the cached group
        /// and recalculates tax before notifying.
        /// </summary>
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
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int SupplierID
        {
            get { return _SupplierID; }
            set
            {
                if (propertyChangeChecks(this, _SupplierID, value))
                {
                    _SupplierID = value;
                    Supplier_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Empty text stands in for a missing supplier, so reports always get a string.
        /// </summary>
        [GarroraReportOptions(true, false, "Supplier")]
        public string SupplierString
        {
            get
            {
                if (Supplier == null)
                {
                    return "";
                }
                else
                {
                    return Supplier.DisplayName;
                }
            }
        }

        /// <summary>
        /// A supplier ID that is not positive, or a record that is not found, leaves the cached
        /// value null. The flag is still set, so the lookup is not retried until SupplierID
        /// changes.
        /// </summary>
        public TCompany Supplier
        {
            get
            {
                if (Supplier_CACHED == false)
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

        /// <summary>
        /// The enum name of ItemType, such as Time or Material, exposed as text.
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
                if (ItemGroup == null)
                {
                    return "";
                }
                else
                {
                    return ItemGroup.Description;
                }
            }
        }

        /// <summary>
        /// The item group's Order, or 0 when there is no group. ItemGroupOrder returns the same
        /// value.
        /// </summary>
        public decimal GroupOrder
        {
            get
            {
                if (ItemGroup == null)
                {
                    return decimal.Zero;
                }
                else
                {
                    return ItemGroup.Order;
                }
            }
        }

        /// <summary>
        /// The group is resolved in one of two ways, depending on whether the parent holds item
        /// groups.
        /// </summary>
        public TItemGroup ItemGroup
        {
            get
            {
                if (ItemGroup_CACHED == false)
                {
                    // A parent that holds groups is searched in memory by GroupID, and the
                    // database is not read. A miss is cached as null until ItemGroup_CACHED is
                    // cleared, for example by the GroupID setter.
                    if (ParentObject != null && ParentObject is IHasGroupedItems)
                    {
                        TItemGroup found = ((IHasGroupedItems)ParentObject).ItemGroups.Find(o => o.ID == GroupID);

                        //while reading from db, this will be null sometimes, so we may have to load from 
                        //there after the initial read
                        _ItemGroup = found;
                    }
                    //old 
                    else
                    {
                        _ItemGroup = null;

                        try
                        {
                            if (GroupID > 0)
                            {
                                // Without such a parent, the group is read by ID, including
                                // archived records. A missing record is swallowed and leaves null.
                                _ItemGroup = new TItemGroup(GroupID, (eReadOptions.Archived));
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

        /// <summary>
        /// Besides direct assignment, the ItemDate setter moves this date when it matched the old
        /// item date or was unset.
        /// </summary>
        public DateTime OutwardTravelDate
        {
            get { return _OutwardTravelDate; }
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
            get { return _ReturnTravelDate; }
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
        /// All four travel time setters recompute TravelTimeDecimal through
        /// CalcTravelTimeFromOutwardAndReturn, which adds the two legs.
        /// </summary>
        public DateTime OutwardTravelStartTime
        {
            get { return _OutwardTravelStartTime; }
            set
            {
                if (propertyChangeChecks(this, _OutwardTravelStartTime, value))
                {
                    _OutwardTravelStartTime = value;
                    CalcTravelTimeFromOutwardAndReturn();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime OutwardTravelEndTime
        {
            get { return _OutwardTravelEndTime; }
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

        public DateTime ReturnTravelStartTime
        {
            get { return _ReturnTravelStartTime; }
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

        public DateTime ReturnTravelEndTime
        {
            get { return _ReturnTravelEndTime; }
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
        /// Sums the outward and return legs into TravelTimeDecimal using the same per-leg rule as
        /// CalcHrsDuration. Only the time of day decides whether a leg crosses midnight. Example:
        /// outward 08:00 to 09:30 gives 1.5 and return 17:00 to 18:15 gives 1.25, so travel time
        /// becomes 2.75.
        /// </summary>
        private void CalcTravelTimeFromOutwardAndReturn()
        {
            decimal decTotal = default(decimal);
            DateTime startTime;
            DateTime endTime;
            TimeSpan HoursBetween;
            startTime = OutwardTravelStartTime;
            endTime = OutwardTravelEndTime;
            //calulate
            if (startTime.TimeOfDay <= endTime.TimeOfDay)
            {
                //start and end on same day
                HoursBetween = endTime - startTime;
                // Whole hours plus minutes as a fraction rounded to two places. 20 minutes becomes
                // 0.33, and seconds are dropped. TimeSpan.Hours excludes whole days, so only the
                // part under 24 hours counts.
                decTotal = System.Convert.ToDecimal(HoursBetween.Hours) + System.Math.Round(System.Convert.ToDecimal(HoursBetween.Minutes) / new decimal(60), 2);
            }
            else
            {
                //starts 1 day, ends another
                HoursBetween = ((startTime.Date.AddDays(1)).AddTicks(endTime.TimeOfDay.Ticks)) - startTime;
                // Overnight leg: an end of 02:15 is placed on the day after the start, so a 22:00
                // start gives 4 hours 15 minutes, which is 4.25.
                decTotal = System.Convert.ToDecimal(HoursBetween.Hours) + System.Math.Round(System.Convert.ToDecimal(HoursBetween.Minutes) / new decimal(60), 2);
            }
            startTime = ReturnTravelStartTime;
            endTime = ReturnTravelEndTime;
            //calulate
            if (startTime.TimeOfDay <= endTime.TimeOfDay)
            {
                //start and end on same day
                HoursBetween = endTime - startTime;
                decTotal = decTotal + System.Convert.ToDecimal(HoursBetween.Hours) + System.Math.Round(System.Convert.ToDecimal(HoursBetween.Minutes) / new decimal(60), 2);
            }
            else
            {
                //starts 1 day, ends another
                HoursBetween = ((startTime.Date.AddDays(1)).AddTicks(endTime.TimeOfDay.Ticks)) - startTime;
                decTotal = decTotal + System.Convert.ToDecimal(HoursBetween.Hours) + System.Math.Round(System.Convert.ToDecimal(HoursBetween.Minutes) / new decimal(60), 2);
            }

            // Assigned through the property so that change checks, RecalcTax and notification run
            // as they do for a direct edit.
            TravelTimeDecimal = decTotal;
        }

        public int StatusClassificationID
        {
            get { return _StatusClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _StatusClassificationID, value))
                {
                    _StatusClassificationID = value;
                    StatusClassification_CACHED = false; //clears classifcation, however won't set quote as modified which is required
                }
                afterPropertyChanged( MethodBase.GetCurrentMethod().Name ); //sets quote as changed :( requried in this case
            }
        }

        /// <summary>
        /// Read by the stored classification ID, including archived records. A missing record is
        /// cached as null.
        /// </summary>
        public TClassification StatusClassification
        {
            get
            {
                if (StatusClassification_CACHED == false)
                {
                    _StatusClassification = null;
                    try
                    {
                        if (_StatusClassificationID > 0)
                        {
                            _StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    StatusClassification_CACHED = true;
                }
                return _StatusClassification;
            }
        }

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (propertyChangeChecks(this, _IsActive, value))
                {
                    _IsActive = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Changing the location clears the cached PreferredLocation so that it is read again for
        /// the new ID.
        /// </summary>
        public int LocationID
        {
            get { return _LocationID; }
            set
            {
                if (propertyChangeChecks(this, _LocationID, value))
                {
                    _LocationID = value;
                    PreferredLocation_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Read with Any_USE_WITH_CARE. A missing record yields null, as does a location ID that is
        /// not positive.
        /// </summary>
        public TProductLocation PreferredLocation
        {
            get
            {
                if (PreferredLocation_CACHED == false)
                {
                    _PreferredLocation = null;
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

        public decimal CommissionRate
        {
            get { return _CommissionRate; }
            set
            {
                if (propertyChangeChecks(this, _CommissionRate, value))
                {
                    _CommissionRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Decides whether CostTotal uses linked purchase order totals. SetDefaultValues seeds it
        /// from Settings.Purchasing.UsePOCost.
        /// </summary>
        public bool CostFromPOItems
        {
            get { return _CostFromPOItem; }
            set
            {
                if (propertyChangeChecks(this, _CostFromPOItem, value))
                {
                    _CostFromPOItem = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Held only in memory. It is neither written by UpdateSpecific nor read by
        /// LoadDataSpecific.
        /// </summary>
        public decimal DispatchedStockQty { get; set; }

        /// <summary>
        /// Formats the purchase order total in the quote's currency format. Quote and its Currency
        /// must be non-null when this is read.
        /// </summary>
        public string POItemTotalFormatted
        {
            get
            {
                string strFormat;
                //using quote formatting because it converts it to qts currency
                strFormat = Quote.Currency.DisplayFormat;
                return POItemsTotalInQuoteCurrency.ToString(strFormat);
            }
        }

        /// <summary>
        /// Formats the raw Price, without markup, using the first format available: the product's
        /// currency, then the default currency, then plain decimal text.
        /// </summary>
        public string PriceFormattedFromProduct
        {
            get
            {
                if (Product != null && Product.Currency != null)
                {
                    string strFormat = Product.Currency.DisplayFormat;
                    return _Price.ToString(strFormat);
                }
                else if (TCurrency.DefaultCurrency != null)
                {
                    string strFormat = TCurrency.DefaultCurrency.DisplayFormat;
                    return _Price.ToString(strFormat);
                }
                else
                {
                    return _Price.ToString();
                }
            }
        }

        /// <summary>
        /// Same fallback order as PriceFormattedFromProduct, applied to the stored TaxAmount.
        /// </summary>
        public string TaxFormattedFromProduct
        {
            get
            {
                if ((Product != null) && (Product.Currency != null))
                {
                    string strFormat = Product.Currency.DisplayFormat;
                    return _TaxAmount.ToString(strFormat);
                }
                else if (TCurrency.DefaultCurrency != null)
                {
                    string strFormat = TCurrency.DefaultCurrency.DisplayFormat;
                    return _TaxAmount.ToString(strFormat);
                }
                else
                {
                    return _TaxAmount.ToString();
                }
            }
        }

        /// <summary>
        /// Same fallback order, applied to TotalGross.
        /// </summary>
        public string TotalGrossFormattedFromProduct
        {
            get
            {
                if (Product != null && Product.Currency != null)
                {
                    string strFormat = Product.Currency.DisplayFormat;
                    return TotalGross.ToString(strFormat);
                }
                else if (TCurrency.DefaultCurrency != null)
                {
                    string strFormat = TCurrency.DefaultCurrency.DisplayFormat;
                    return TotalGross.ToString(strFormat);
                }
                else
                {
                    return TotalGross.ToString();
                }
            }
        }

        /// <summary>
        /// Converts each purchase order item total into the quote's currency by dividing by its
        /// order's exchange rate and multiplying by the quote's rate. Example: an item total of 100
        /// on an order at rate 2, with the quote at rate 1.5, contributes 100 / 2 × 1.5 = 75.
        /// </summary>
        public decimal POItemsTotalInQuoteCurrency
        {
            get
            {
                decimal _POItemTotal = default(decimal);
                decimal exch_rate = Quote.ExchangeRate;

                // A quote rate of zero is treated as 1, so totals are still converted rather than
                // zeroed.
                if (exch_rate == decimal.Zero)
                {
                    exch_rate = decimal.One;
                }

                foreach (TPurchaseOrderItem poI in POItems)
                {
                    // An order with a zero rate contributes nothing, which also avoids dividing by
                    // zero.
                    if (poI.PurchaseOrder.ExchangeRate != decimal.Zero)
                    {
                        _POItemTotal += poI.TotalStored / poI.PurchaseOrder.ExchangeRate * exch_rate;
                    }
                    else
                    {
                        _POItemTotal += decimal.Zero;
                    }
                }
                // Rounded to two places once, after summing, so that per-item remainders are not
                // rounded separately.
                _POItemTotal = Rounding.Round(_POItemTotal, 2);
                return _POItemTotal;
            }
        }

        /// <summary>
        /// Forces POItems to rebuild from the links on its next read.
        /// </summary>
        public void ClearPOItemsCACHEDFlag()
        {
            POItems_CACHED = false;
        }

        /// <summary>
        /// Builds the list once from linked records and returns the same list object until the flag
        /// is cleared.
        /// </summary>
        public List<TPurchaseOrderItem> POItems
        {
            get
            {
                if (POItems_CACHED == false)
                {
                    _POItems = new List<TPurchaseOrderItem>();
                    // Links are searched in any direction, so the same purchase order item can
                    // appear more than once. The ID check in the filter drops such repeats.
                    foreach (TBase o in TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, this))
                    {
                        // An item is kept only when its purchase order exists, is not archived or
                        // deleted, and belongs to this item's quote.
                        if (o is TPurchaseOrderItem
                            && ((TPurchaseOrderItem)o).PurchaseOrder != null
                            && ((TPurchaseOrderItem)o).PurchaseOrder.ArchivedOrDeleted == false
                            ///linker is currently broken
                            && this.Quote != null
                            && this.Quote.PurchaseOrders.Exists(po => po.ID == ((TPurchaseOrderItem)o).PurchaseOrderID)
                            && _POItems.Find(item => item.ID == ((TPurchaseOrderItem)o).ID) == null)
                        {
                            _POItems.Add((TPurchaseOrderItem)o);
                        }
                    }
                    POItems_CACHED = true;
                }
                return _POItems;
            }
        }

        /// <summary>
        /// Not cached here. Each read goes through Quote, which is cached, and returns null when
        /// there is no quote.
        /// </summary>
        public TCompany Company
        {
            get
            {
                TCompany o = null;
                if (Quote != null)
                {
                    o = Quote.Company;
                }
                return o;
            }
        }

        /// <summary>
        /// Reads the contact for a positive ContactID, otherwise caches null. Unlike Supplier, no
        /// RecordNotFoundException is caught here.
        /// </summary>
        public TContact Contact
        {
            get
            {
                if (Contact_CACHED == false)
                {
                    if (ContactID > 0)
                    {
                        _Contact = new TContact(ContactID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    else
                    {
                        _Contact = null;
                    }
                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }

        public string ContactName
        {
            get { if (Contact != null) return Contact.DisplayName; else return ""; }
        }

        /// <summary>
        /// Clears both the cached company and its flag, so the next ContactCompany read loads the
        /// new ID.
        /// </summary>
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
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TCompany ContactCompany
        {
            get
            {
                if (ContactCompany_CACHED == false)
                {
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

        [DatabaseFieldName("PartRef")]
        public string PartRef
        {
            get { return _PartRef; }
            set
            {
                if (propertyChangeChecks(this, _PartRef, value))
                {
                    _PartRef = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A null backing value reads as an empty string, so callers never see null.
        /// </summary>
        [Spellcheck(SpellcheckAttribute.eTextFieldType.HTML, false)]
        public string Description
        {
            get
            {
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
                    Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// TBase.GetPlainText receives the field and its flag by reference, so it can fill and mark
        /// the cache. Edits to Description or Description_Formatted clear the flag.
        /// </summary>
        [GarroraReportOptions(true, true, "Description (Plain Text)")]
        public string Description_PlainText
        {
            get
            {
                return TBase.GetPlainText(Description, Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED);
            }
            set
            {
                if (
                    //reversal support
                    propertyChangeChecks(this, _Description, value)
                    )
                {
                    // Plain text written through this setter becomes all three forms at once. The
                    // cache flag is set so that the plain text is not derived again from them.
                    _Description = value;
                    _Description_Formatted = value;
                    _Description_PlainText = value;
                    Description_PlainText_CACHED = true;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Changing the formatted text invalidates the cached plain text in the same way as
        /// changing Description does.
        /// </summary>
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
                    Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Besides storing the date, the setter may extend a parent job's end date and carry
        /// matching travel dates along.
        /// </summary>
        [GarroraDemoDate]
        public DateTime ItemDate
        {
            get { return _ItemDate; }
            set
            {
                if (propertyChangeChecks(this, _ItemDate, value))
                {
                    //if travel is on the items date, if it changes the travel date should be update
                    bool OutwardTravelDateAndItemDateWasEqual = _OutwardTravelDate.Date.Year == 1900 || _OutwardTravelDate.Date == ItemDate.Date;
                    // Both checks read ItemDate before _ItemDate is replaced, and a year of 1900
                    // counts as an unset travel date. Example: the item and outward travel are on
                    // day 3 and return is on day 4. Moving the item to day 5 moves outward to day
                    // 5 and leaves return on day 4.
                    bool ReturnTravelDateAndItemDateWasEqual = _ReturnTravelDate.Date.Year == 1900 || _ReturnTravelDate.Date == ItemDate.Date;

                    _ItemDate = value;

                    //check the end date of the jobsheet
                    if (ParentObject != null && ParentObject is TJob
                        && ItemType == eItemType.Time && Settings.JobSheets.Behaviour.UpdateJobEndDateWhenAddingLabour)
                    {
                        TJob job = (TJob)ParentObject;

                        // The job end date only moves forward. An earlier item date never shortens
                        // the job.
                        if (job.EndDate < value)
                        {
                            job.EndDate = value;
                        }
                    }

                    if (OutwardTravelDateAndItemDateWasEqual)
                    {
                        // The travel dates are assigned through their setters, so each one gets
                        // its own change checks and notification before the ItemDate notification.
                        OutwardTravelDate = _ItemDate;
                    }

                    if (ReturnTravelDateAndItemDateWasEqual)
                    {
                        ReturnTravelDate = _ItemDate;
                    }

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Unit cost used by CostTotal for materials and miscellaneous items. Cost setters do not
        /// call RecalcTax, because tax is taken from Total only.
        /// </summary>
        public decimal CostEach
        {
            get { return _CostEach; }
            set
            {
                if (propertyChangeChecks(this, _CostEach, value))
                {
                    _CostEach = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CostRate
        {
            get { return _CostRate; }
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
        /// Sets _HoursDurationDecimal from StartTime and EndTime without raising change
        /// notification. Example: 09:00 to 17:30 gives 8 + 0.5 = 8.5. A start of 23:00 with an end
        /// of 01:00 is treated as overnight and gives 2.
        /// </summary>
        private void CalcHrsDuration()
        {
            DateTime startTime;
            DateTime endTime;
            TimeSpan HoursBetween;
            decimal decTotal = default(decimal);
            startTime = StartTime;
            endTime = EndTime;
            //calulate
            if (startTime.TimeOfDay <= endTime.TimeOfDay)
            {
                //start and end on same day
                HoursBetween = endTime - startTime;
                decTotal = System.Convert.ToDecimal(HoursBetween.Hours) + System.Math.Round(System.Convert.ToDecimal(HoursBetween.Minutes) / new decimal(60), 2);
            }
            else
            {
                //starts 1 day, ends another
                HoursBetween = ((startTime.Date.AddDays(1)).AddTicks(endTime.TimeOfDay.Ticks)) - startTime;
                decTotal = System.Convert.ToDecimal(HoursBetween.Hours) + System.Math.Round(System.Convert.ToDecimal(HoursBetween.Minutes) / new decimal(60), 2);
            }
            _HoursDurationDecimal = decTotal;
        }

        /// <summary>
        /// CalcHrsDuration runs before RecalcTax, because a time item's Total uses the duration
        /// through WorkTotal. Reversing the order would tax the old duration.
        /// </summary>
        public DateTime StartTime
        {
            get { return _StartTime; }
            set
            {
                if (propertyChangeChecks(this, _StartTime, value))
                {
                    _StartTime = value;
                    CalcHrsDuration();
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime EndTime
        {
            get { return _EndTime; }
            set
            {
                if (propertyChangeChecks(this, _EndTime, value))
                {
                    _EndTime = value;
                    CalcHrsDuration();
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A TQuote parent is used as it is, so the item shares the in-memory quote. Without one,
        /// the quote is read by QuoteID, or null is cached when the ID is not positive.
        /// </summary>
        public TQuote Quote
        {
            get
            {
                if (Quote_CACHED == false)
                {
                    if (ParentObject != null && ParentObject is TQuote)
                    {
                        _Quote = (TQuote)ParentObject;
                    }
                    else if (QuoteID > 0)
                    {
                        _Quote = new TQuote(QuoteID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    else
                    {
                        _Quote = null;
                    }
                    Quote_CACHED = true;
                }
                return _Quote;
            }
        }

        /// <summary>
        /// Exposed as nullable over an int field, so the getter never returns null. The setter
        /// stores value.Value and therefore expects a non-null value.
        /// </summary>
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
                    _ProductID = value.Value;
                    _Product = null;
                    Product_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, false, "Package Description")]
        public string ProductPackageDescription
        {
            get { if (Product != null) return Product.PackageDescription; else return ""; }
        }

        /// <summary>
        /// A positive ID loads the product once, and a missing record caches null. For a zero ID
        /// nothing is loaded and the flag stays false, so the getter returns _Product, which the
        /// ProductID setter clears.
        /// </summary>
        public TProduct Product
        {
            get
            {
                if (Product_CACHED == false)
                {
                    if (ProductID != null)
                    {
                        if (ProductID > 0)
                        {
                            _Product = null;
                            try
                            {
                                _Product = new TProduct((int)ProductID, eReadOptions.Any_USE_WITH_CARE);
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
            get { if (Product == null) return ""; else return Product.ProductCodeAndType; }
        }

        /// <summary>
        /// A new tax code copies its rate into TaxRate through that setter, which recalculates tax.
        /// A code that is not found leaves the current rate unchanged.
        /// </summary>
        public int TaxCodeID
        {
            get { return _TaxCodeID; }
            set
            {
                if (propertyChangeChecks(this, _TaxCodeID, value))
                {
                    bool IDHasChanged = (_TaxCodeID != value);
                    _TaxCodeID = value;
                    TaxCode_CACHED = false;
                    if (IDHasChanged)
                    {
                        try
                        {
                            TaxRate = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE).TaxRate; //and recalc
                        }
                        catch (RecordNotFoundException) { }
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Reads whatever TaxCodeID holds, zero included, with no not-found handling.
        /// </summary>
        public TTaxCode TaxCode
        {
            get
            {
                if (TaxCode_CACHED == false)
                {
                    _TaxCode = new TTaxCode(TaxCodeID, eReadOptions.Any_USE_WITH_CARE);
                    TaxCode_CACHED = true;
                }
                return _TaxCode;
            }
        }

        public decimal TaxRate
        {
            get { return _TaxRate; }
            set
            {
                if (propertyChangeChecks(this, _TaxRate, value))
                {
                    _TaxRate = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Tax is computed from Total and kept at two precisions. Example: a Total of 10.05 at a
        /// rate of 17.5 gives 1.75875, which is stored as 1.758750 unrounded and as 1.76 in
        /// TaxAmount. Assigning TaxAmount through its setter raises a change notification.
        /// </summary>
        public void RecalcTax()
        {
            _TaxAmountNotRounded = Rounding.Round(Total * TaxRate / 100m, 6); //extra rounding for sage
            TaxAmount = Rounding.Round(_TaxAmountNotRounded, 2); //usual rounding
        }

        public decimal TaxAmount
        {
            get { return _TaxAmount; }
            set
            {
                if (propertyChangeChecks(this, _TaxAmount, value))
                {
                    _TaxAmount = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal TaxAmountNotRounded
        {
            get { return _TaxAmountNotRounded; }
            set
            {
                if (propertyChangeChecks(this, _TaxAmountNotRounded, value))
                {
                    _TaxAmountNotRounded = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Adds the stored TaxAmount, which RecalcTax refreshes, rather than computing tax again
        /// here.
        /// </summary>
        public decimal TotalGross
        {
            get { return Total + TaxAmount; } //irrespective of tax rate
        }

        /// <summary>
        /// Clears the cached Contact after the change notification, so the next read loads the new
        /// contact.
        /// </summary>
        public int ContactID
        {
            get { return _ContactID; }
            set
            {
                if (propertyChangeChecks(this, _ContactID, value))
                {
                    _ContactID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    Contact_CACHED = false;
                }
            }
        }

        [DatabaseFieldName("ChargeOutRate_Description")]
        public string ChargeOutRate_Description
        {
            get { return _ChargeOutRate_Description; }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_Description, value))
                {
                    _ChargeOutRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Charge-out tier values feed WorkTotal and therefore Total, so these setters recalculate
        /// tax.
        /// </summary>
        public decimal ChargeOutRate_FirstX
        {
            get { return _ChargeOutRate_FirstX; }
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

        public decimal ChargeOutRate_FirstXRate
        {
            get { return _ChargeOutRate_FirstXRate; }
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

        /// <summary>
        /// For time items with a non-zero cost rate, Markup is derived as the margin over cost.
        /// Example: a cost rate of 30 and a charge-out of 45 give (45 − 30) / 30 × 100 = 50.
        /// </summary>
        public decimal ChargeOutRate_Rate
        {
            get { return _ChargeOutRate_Rate; }
            set
            {
                if (propertyChangeChecks(this, _ChargeOutRate_Rate, value))
                {
                    _ChargeOutRate_Rate = value;
                    if (this.ItemType == Garrora.eItemType.Time &&
                        this.CostRate_Rate != 0)
                    {
                        this._Markup = Rounding.Round((ChargeOutRate_Rate - CostRate_Rate) / CostRate_Rate * 100, 2);
                    }

                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("CostRate_Description")]
        public string CostRate_Description
        {
            get { return _CostRate_Description; }
            set
            {
                if (propertyChangeChecks(this, _CostRate_Description, value))
                {
                    _CostRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Cost tier values affect only CostTotal, so this setter and the other cost setters skip
        /// RecalcTax.
        /// </summary>
        public decimal CostRate_FirstX
        {
            get { return _CostRate_FirstX; }
            set
            {
                if (propertyChangeChecks(this, _CostRate_FirstX, value))
                {
                    _CostRate_FirstX = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CostRate_FirstXRate
        {
            get { return _CostRate_FirstXRate; }
            set
            {
                if (propertyChangeChecks(this, _CostRate_FirstXRate, value))
                {
                    _CostRate_FirstXRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Keeps Markup in step when the cost side changes, but only when the cost rate is
        /// positive. Example: a cost of 40 with a charge-out of 50 gives a markup of 25.
        /// </summary>
        public decimal CostRate_Rate
        {
            get { return _CostRate_Rate; }
            set
            {
                if (propertyChangeChecks(this, _CostRate_Rate, value))
                {
                    _CostRate_Rate = value;
                    if (this.ItemType == Garrora.eItemType.Time && this.CostRate_Rate > 0)
                    {
                        this._Markup = Rounding.Round((ChargeOutRate_Rate - CostRate_Rate) / CostRate_Rate * 100m, 2);
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Shows the tier length as a time on 1900-01-01. For example, 1.5 becomes 01:30. Values of
        /// 24 or more fall outside the hour range that the DateTime constructor accepts and raise
        /// an exception.
        /// </summary>
        public DateTime ChargeOutRate_FirstXAsHours
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Floor(ChargeOutRate_FirstX));
                int Mins = System.Convert.ToInt32((ChargeOutRate_FirstX - Hrs) * 60);
                return new DateTime(1900, 1, 1, Hrs, Mins, 0);
            }
            set
            {
                TQuoteItem item = this;

                // Goes through the ChargeOutRate_FirstX property, so change checks and tax
                // recalculation run. For example, 01:45 becomes 1 + 45/60 = 1.75.
                item.ChargeOutRate_FirstX = (decimal)value.Hour + (decimal)value.Minute / 60;
            }
        }

        public DateTime CostRate_FirstXAsHours
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Floor(CostRate_FirstX));
                int Mins = System.Convert.ToInt32((CostRate_FirstX - Hrs) * 60);
                return new DateTime(1900, 1, 1, Hrs, Mins, 0);
            }
            set
            {
                TQuoteItem item = this;

                item.CostRate_FirstX = (decimal)value.Hour + (decimal)value.Minute / 60;
            }
        }

        public decimal WorkRate
        {
            get { return _WorkRate; }
            set
            {
                if (propertyChangeChecks(this, _WorkRate, value))
                {
                    _WorkRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal WorkCostRate
        {
            get { return _WorkCostRate; }
            set
            {
                if (propertyChangeChecks(this, _WorkCostRate, value))
                {
                    _WorkCostRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Charge for work hours under the charge-out tier. Example: 5 hours with FirstX 2,
        /// FirstXRate 100 and Rate 40 gives 100 × 2 / 2 + 40 × 3 = 220. With 1 hour the first-tier
        /// part is prorated to 100 × 1 / 2 = 50.
        /// </summary>
        public decimal WorkTotal
        {
            get
            {
                decimal Atnormal = HoursDurationDecimal - ChargeOutRate_FirstX;
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                decimal firstX = ChargeOutRate_FirstX;
                if (HoursDurationDecimal < ChargeOutRate_FirstX)
                {
                    firstX = HoursDurationDecimal;
                }
                // A zero tier length avoids dividing by zero, and all hours are then charged at
                // Rate.
                if (ChargeOutRate_FirstX == decimal.Zero)
                {
                    return Rounding.Round(ChargeOutRate_Rate * Atnormal);
                }
                return Rounding.Round(((ChargeOutRate_FirstXRate * firstX) / ChargeOutRate_FirstX) + (ChargeOutRate_Rate * Atnormal));
            }
        }

        /// <summary>
        /// Same tier rule on the cost rates. Example: 5 hours with CostRate_FirstX 0 and
        /// CostRate_Rate 30 gives 150.
        /// </summary>
        public decimal WorkCostTotal
        {
            get
            {
                decimal Atnormal = HoursDurationDecimal - CostRate_FirstX;
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                decimal firstX = CostRate_FirstX;
                if (HoursDurationDecimal < CostRate_FirstX)
                {
                    firstX = HoursDurationDecimal;
                }
                if (CostRate_FirstX == decimal.Zero)
                {
                    return Rounding.Round(CostRate_Rate * Atnormal);
                }
                return Rounding.Round(((CostRate_FirstXRate * firstX) / CostRate_FirstX) + (CostRate_Rate * Atnormal));
            }

        }

        /// <summary>
        /// Work duration feeds WorkTotal, so a change recalculates tax before notifying.
        /// </summary>
        public decimal HoursDurationDecimal
        {
            get { return _HoursDurationDecimal; }
            set
            {
                if (propertyChangeChecks(this, _HoursDurationDecimal, value))
                {
                    _HoursDurationDecimal = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Today's date plus the duration. Hours are truncated and minutes rounded, so 7.75 becomes
        /// 07:45.
        /// </summary>
        public DateTime HoursDurationDateTime
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Truncate(HoursDurationDecimal));
                int Mins = System.Convert.ToInt32(System.Math.Round((HoursDurationDecimal - System.Convert.ToDecimal(Hrs)) * 60, 0));
                DateTime dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                dt = dt.AddHours(Hrs);
                dt = dt.AddMinutes(Mins);
                return dt;
            }
            set
            {
                // Writes the field directly and recalculates tax, without the change checks and
                // notification that the decimal setter performs. For example, 07:20 becomes 7 +
                // 0.3333 = 7.3333.
                _HoursDurationDecimal = System.Convert.ToDecimal(value.Hour) + System.Convert.ToDecimal(System.Math.Round(System.Convert.ToDecimal(value.Minute) / 60, 4));
                RecalcTax();
            }
        }

        /// <summary>
        /// Travel hours feed TravelTotal and therefore Total, so a change recalculates tax.
        /// </summary>
        public decimal TravelTimeDecimal
        {
            get { return _TravelTime; }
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

        /// <summary>
        /// The hours are added to DateTime's default (year 1, midnight). Convert.ToInt32 rounds the
        /// minutes to the nearest integer, so 2.33 hours gives 19.8, which becomes 02:20.
        /// </summary>
        public DateTime TravelTimeDateTime
        {
            get
            {
                DateTime sTotal = default(DateTime);
                int Hrs = System.Convert.ToInt32((System.Math.Floor(_TravelTime)));
                int Mins = System.Convert.ToInt32((_TravelTime - Hrs) * new decimal(60));
                sTotal = sTotal.AddHours(Hrs);
                sTotal = sTotal.AddMinutes(Mins);
                return sTotal;
            }
            set
            {
                // The parameterless check is called and its result is not examined, so the new
                // value is always assigned.
                propertyChangeChecks(this);
                _TravelTime = Rounding.Round((decimal)value.Hour + System.Convert.ToDecimal(value.Minute) / 60);
                RecalcTax();
                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Each of these travel rate getters returns the matching work-rate field while
        /// TravelAtWorkRates is true.
        /// </summary>
        [DatabaseFieldName("TravelChargeOutRate_Description")]
        public string TravelChargeOutRate_Description
        {
            get
            {
                if (this.TravelAtWorkRates)
                {
                    return _ChargeOutRate_Description;
                }
                else
                {
                    return _TravelChargeOutRate_Description;
                }
            }
            // The setter always writes the travel-specific field. A value set while
            // TravelAtWorkRates is true is only seen after the flag is turned off.
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_Description, value))
                {
                    _TravelChargeOutRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal TravelChargeOutRate_FirstX
        {
            get
            {
                if (this.TravelAtWorkRates)
                {
                    return _ChargeOutRate_FirstX;
                }
                else
                {
                    return _TravelChargeOutRate_FirstX;
                }
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_FirstX, value))
                {
                    _TravelChargeOutRate_FirstX = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal TravelChargeOutRate_FirstXRate
        {
            get
            {
                if (this.TravelAtWorkRates)
                {
                    return _ChargeOutRate_FirstXRate;
                }
                else
                {
                    return _TravelChargeOutRate_FirstXRate;
                }
            }
            set
            {
                if (propertyChangeChecks(this, _TravelChargeOutRate_FirstXRate, value))
                {
                    _TravelChargeOutRate_FirstXRate = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal TravelChargeOutRate_Rate
        {
            get
            {
                if (this.TravelAtWorkRates)
                {
                    return _ChargeOutRate_Rate;
                }
                else
                {
                    return _TravelChargeOutRate_Rate;
                }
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

        [DatabaseFieldName("TravelCostRate_Description")]
        public string TravelCostRate_Description
        {
            get
            {
                if (this.TravelAtWorkRates)
                {
                    return _CostRate_Description;
                }
                else
                {
                    return _TravelCostRate_Description;
                }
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

        public decimal TravelCostRate_FirstX
        {
            get
            {
                if (this.TravelAtWorkRates)
                {
                    return _CostRate_FirstX;
                }
                else
                {
                    return _TravelCostRate_FirstX;
                }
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

        public decimal TravelCostRate_FirstXRate
        {
            get
            {
                if (this.TravelAtWorkRates)
                {
                    return _CostRate_FirstXRate;
                }
                else
                {
                    return _TravelCostRate_FirstXRate;
                }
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

        public decimal TravelCostRate_Rate
        {
            get
            {
                if (this.TravelAtWorkRates)
                {
                    return _CostRate_Rate;
                }
                else
                {
                    return _TravelCostRate_Rate;
                }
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

        /// <summary>
        /// Switching between work and travel rates changes TravelTotal, so tax is recalculated.
        /// </summary>
        public bool TravelAtWorkRates
        {
            get { return _TravelAtWorkRates; }
            set
            {
                if (propertyChangeChecks(this, _TravelAtWorkRates, value))
                {
                    _TravelAtWorkRates = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Tier rule on travel time with the effective travel charge-out rates. Example: 0.5 hours
        /// with FirstX 1, FirstXRate 60 and Rate 45 gives 60 × 0.5 / 1 = 30.
        /// </summary>
        public decimal TravelTotal
        {
            get
            {
                decimal Atnormal = TravelTimeDecimal - TravelChargeOutRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                decimal firstX = TravelChargeOutRate_FirstX;
                if (TravelTimeDecimal < TravelChargeOutRate_FirstX)
                {
                    firstX = TravelTimeDecimal;
                }
                if (TravelChargeOutRate_FirstX == decimal.Zero)
                {
                    return Rounding.Round(TravelChargeOutRate_Rate * Atnormal);
                }
                return Rounding.Round(((TravelChargeOutRate_FirstXRate * firstX) / TravelChargeOutRate_FirstX) + (TravelChargeOutRate_Rate * Atnormal));
            }
        }

        /// <summary>
        /// Same rule on the effective travel cost rates. Example: 3 hours with FirstX 1, FirstXRate
        /// 25 and Rate 20 gives 25 + 20 × 2 = 65.
        /// </summary>
        public decimal TravelCostTotal
        {
            get
            {
                decimal Atnormal = TravelTimeDecimal - TravelCostRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                decimal firstX = TravelCostRate_FirstX;
                if (TravelTimeDecimal < TravelCostRate_FirstX)
                {
                    firstX = TravelTimeDecimal;
                }
                if (TravelCostRate_FirstX == decimal.Zero)
                {
                    return Rounding.Round(TravelCostRate_Rate * Atnormal);
                }

                return Rounding.Round(((TravelCostRate_FirstXRate * firstX) / TravelCostRate_FirstX) + (TravelCostRate_Rate * Atnormal));
            }
        }

        /// <summary>
        /// Reads the effective tier length, which follows the work rates when TravelAtWorkRates is
        /// set. The setter writes the travel-specific value through its property.
        /// </summary>
        public DateTime TravelChargeOutRate_FirstXAsHours
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Floor(TravelChargeOutRate_FirstX));
                int Mins = System.Convert.ToInt32((TravelChargeOutRate_FirstX - Hrs) * 60);
                return new DateTime(1900, 1, 1, Hrs, Mins, 0);
            }
            set
            {
                TQuoteItem item = this;

                item.TravelChargeOutRate_FirstX = (decimal)value.Hour + (decimal)value.Minute / 60;
            }
        }

        public DateTime TravelCostRate_FirstXAsHours
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Floor(TravelCostRate_FirstX));
                int Mins = System.Convert.ToInt32((TravelCostRate_FirstX - Hrs) * 60);
                return new DateTime(1900, 1, 1, Hrs, Mins, 0);
            }
            set
            {
                TQuoteItem item = this;

                item.TravelCostRate_FirstX = (decimal)value.Hour + (decimal)value.Minute / 60;
            }
        }

        /// <summary>
        /// Mileage feeds MileageTotal and therefore Total, so a change recalculates tax.
        /// </summary>
        public decimal Mileage
        {
            get { return _Mileage; }
            set
            {
                if (propertyChangeChecks(this, _Mileage, value))
                {
                    _Mileage = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The miles that fall in the first tier. Example: with FirstX 50, a mileage of 30 gives 30
        /// and a mileage of 80 gives 50.
        /// </summary>
        public decimal MilesAtFirstRate
        {
            get
            {
                decimal firstX = MileageChargeOutRate_FirstX;
                if (Mileage < MileageChargeOutRate_FirstX)
                {
                    firstX = Mileage;
                }
                return firstX;
            }
        }

        /// <summary>
        /// The miles beyond the first tier, never negative. With FirstX 50, a mileage of 80 gives
        /// 30.
        /// </summary>
        public decimal MilesAtNormalRate
        {
            get
            {
                decimal Atnormal = Mileage - MileageChargeOutRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                return Atnormal;
            }
        }

        /// <summary>
        /// The travel hours that fall in the first charge-out tier, capped at the tier length.
        /// </summary>
        public decimal TravelDurationAtFirstRate
        {
            get
            {
                decimal firstX = TravelChargeOutRate_FirstX;
                if (TravelTimeDecimal < TravelChargeOutRate_FirstX)
                {
                    firstX = TravelTimeDecimal;
                }
                return firstX;
            }
        }

        /// <summary>
        /// Splits the decimal hours into a TimeSpan. The minutes are rounded by Convert.ToInt32, so
        /// 1.333 hours becomes 1:20.
        /// </summary>
        public TimeSpan TravelDurationAtNormalRateHrs
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Truncate(TravelDurationAtNormalRate));
                int Mins = System.Convert.ToInt32((TravelDurationAtNormalRate - Hrs) * 60);
                return new TimeSpan(Hrs, Mins, 0);
            }
        }

        public decimal TravelDurationAtNormalRate
        {
            get
            {
                decimal Atnormal = TravelTimeDecimal - TravelChargeOutRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                return Atnormal;
            }
        }

        public TimeSpan TravelDurationAtFirstRateHrs
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Truncate(TravelDurationAtFirstRate));
                int Mins = System.Convert.ToInt32((TravelDurationAtFirstRate - Hrs) * 60);
                return new TimeSpan(Hrs, Mins, 0);
            }
        }

        public decimal TravelCostDurationAtNormalRate
        {
            get
            {
                decimal Atnormal = TravelTimeDecimal - TravelCostRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                return Atnormal;
            }
        }

        public decimal TravelCostDurationAtFirstRate
        {
            get
            {
                decimal firstX = TravelCostRate_FirstX;
                if (TravelTimeDecimal < TravelCostRate_FirstX)
                {
                    firstX = TravelTimeDecimal;
                }
                return firstX;
            }
        }

        /// <summary>
        /// TimeSpan forms of the work tier split, using the same hour and minute conversion as the
        /// travel versions.
        /// </summary>
        public TimeSpan WorkDurationAtNormalRateHrs
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Truncate(WorkDurationAtNormalRate));
                int Mins = System.Convert.ToInt32((WorkDurationAtNormalRate - Hrs) * 60);
                return new TimeSpan(Hrs, Mins, 0);
            }
        }

        public TimeSpan WorkDurationAtFirstRateHrs
        {
            get
            {
                int Hrs = System.Convert.ToInt32(System.Math.Truncate(WorkDurationAtFirstRate));
                int Mins = System.Convert.ToInt32((WorkDurationAtFirstRate - Hrs) * 60);
                return new TimeSpan(Hrs, Mins, 0);
            }
        }

        /// <summary>
        /// The work-hour split behind WorkTotal, exposed for display. For example, 5 hours with
        /// FirstX 2 gives 3 hours at normal rate and 2 hours at first rate.
        /// </summary>
        public decimal WorkDurationAtNormalRate
        {
            get
            {
                decimal Atnormal = HoursDurationDecimal - ChargeOutRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                return Atnormal;
            }
        }

        public decimal WorkDurationAtFirstRate
        {
            get
            {
                decimal firstX = ChargeOutRate_FirstX;
                if (HoursDurationDecimal < ChargeOutRate_FirstX)
                {
                    firstX = HoursDurationDecimal;
                }
                return firstX;
            }
        }

        /// <summary>
        /// The same split measured against the cost tier, matching WorkCostTotal.
        /// </summary>
        public decimal WorkCostDurationAtNormalRate
        {
            get
            {
                decimal Atnormal = HoursDurationDecimal - CostRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                return Atnormal;
            }
        }

        public decimal WorkCostDurationAtFirstRate
        {
            get
            {
                decimal firstX = CostRate_FirstX;
                if (HoursDurationDecimal < CostRate_FirstX)
                {
                    firstX = HoursDurationDecimal;
                }
                return firstX;
            }
        }

        [DatabaseFieldName("MileageChargeOutRate_Description")]
        public string MileageChargeOutRate_Description
        {
            get { return _MileageChargeOutRate_Description; }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_Description, value))
                {
                    _MileageChargeOutRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Mileage charge-out values feed Total, so their setters recalculate tax, while the
        /// mileage cost setters do not.
        /// </summary>
        public decimal MileageChargeOutRate_FirstX
        {
            get { return _MileageChargeOutRate_FirstX; }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_FirstX, value))
                {
                    _MileageChargeOutRate_FirstX = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal MileageChargeOutRate_FirstXRate
        {
            get { return _MileageChargeOutRate_FirstXRate; }
            set
            {
                if (propertyChangeChecks(this, _MileageChargeOutRate_FirstXRate, value))
                {
                    _MileageChargeOutRate_FirstXRate = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal MileageChargeOutRate_Rate
        {
            get { return _MileageChargeOutRate_Rate; }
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

        [DatabaseFieldName("MileageCostRate_Description")]
        public string MileageCostRate_Description
        {
            get { return _MileageCostRate_Description; }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_Description, value))
                {
                    _MileageCostRate_Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal MileageCostRate_FirstX
        {
            get { return _MileageCostRate_FirstX; }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_FirstX, value))
                {
                    _MileageCostRate_FirstX = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal MileageCostRate_FirstXRate
        {
            get { return _MileageCostRate_FirstXRate; }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_FirstXRate, value))
                {
                    _MileageCostRate_FirstXRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal MileageCostRate_Rate
        {
            get { return _MileageCostRate_Rate; }
            set
            {
                if (propertyChangeChecks(this, _MileageCostRate_Rate, value))
                {
                    _MileageCostRate_Rate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Tier rule on mileage. Example: 80 miles with FirstX 50, FirstXRate 20 and Rate 0.45
        /// gives 20 × 50 / 50 + 0.45 × 30 = 33.5.
        /// </summary>
        public decimal MileageTotal
        {
            get
            {
                decimal Atnormal = Mileage - MileageChargeOutRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                decimal firstX = MileageChargeOutRate_FirstX;
                if (Mileage < MileageChargeOutRate_FirstX)
                {
                    firstX = Mileage;
                }
                if (MileageChargeOutRate_FirstX == decimal.Zero)
                {
                    return Rounding.Round(MileageChargeOutRate_Rate * Atnormal);
                }
                return Rounding.Round(((MileageChargeOutRate_FirstXRate * firstX) / MileageChargeOutRate_FirstX) + (MileageChargeOutRate_Rate * Atnormal));
            }
        }

        /// <summary>
        /// Same rule with the mileage cost rates. Example: 120 miles with FirstX 0 and Rate 0.3
        /// gives 36.
        /// </summary>
        public decimal MileageCostTotal
        {
            get
            {
                decimal Atnormal = Mileage - MileageCostRate_FirstX;
                //above gives a -ve value if < 1st x
                if (Atnormal < decimal.Zero)
                {
                    Atnormal = default(decimal);
                }
                decimal firstX = MileageCostRate_FirstX;
                if (Mileage < MileageCostRate_FirstX)
                {
                    firstX = Mileage;
                }
                if (MileageCostRate_FirstX == decimal.Zero)
                {
                    return Rounding.Round(MileageCostRate_Rate * Atnormal);
                }
                return Rounding.Round(((MileageCostRate_FirstXRate * firstX) / MileageCostRate_FirstX) + (MileageCostRate_Rate * Atnormal));
            }
        }

        /// <summary>
        /// Divisor for a material's Quantity, read as at least 1 so that Total and CostTotal never
        /// divide by zero.
        /// </summary>
        public int UnitOfSale
        {
            get
            {
                if (_UnitOfSale <= 0)
                {
                    return 1;
                }
                return _UnitOfSale;
            }
            set
            {
                // Normalised before the change check, so the stored value is at least 1 after any
                // set that gets through.
                if (value <= 0)
                {
                    value = 1;
                }
                if (propertyChangeChecks(this, _UnitOfSale, value))
                {
                    _UnitOfSale = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal Quantity
        {
            get { return _Quantity; }
            set
            {
                if (propertyChangeChecks(this, _Quantity, value))
                {
                    _Quantity = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public decimal Price
        {
            get { return _Price; }
            set
            {
                if (propertyChangeChecks(this, _Price, value))
                {
                    _Price = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Only a negative markup produces a discount. Example: a Price of 50 with a Markup of −10
        /// gives 50 × −1 × −10 / 100 = 5.
        /// </summary>
        public decimal DiscountAmount
        {
            get
            {
                if (Markup < decimal.Zero)
                {
                    return Rounding.Round(Price * decimal.MinusOne * Markup / 100m);
                }

                return decimal.Zero;
            }
        }

        /// <summary>
        /// Only a positive markup produces an amount. Example: a Price of 50 with a Markup of 20
        /// gives 10.
        /// </summary>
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

        public decimal Markup
        {
            get
            {
                return _Markup;
            }
            set
            {
                if (propertyChangeChecks(this, _Markup, value)
                    )
                {
                    _Markup = value;
                    if (ItemType == eItemType.Time)
                    {
                        // For time items the charge-out rate is rebuilt from cost plus markup.
                        // Example: a cost of 30 at a markup of 50 gives 45. Writing the field
                        // directly skips the ChargeOutRate_Rate setter, which would derive the
                        // markup again.
                        _ChargeOutRate_Rate = Rounding.Round(CostRate_Rate + (CostRate_Rate * Markup / 100), 2);
                    }
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Selects the branch that Total, CostTotal and DisplayName use. UpdateSpecific saves it as
        /// a text code.
        /// </summary>
        public eItemType ItemType
        {
            get { return _ItemType; }
            set
            {
                if (propertyChangeChecks(this, _ItemType, value))
                {
                    _ItemType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Writes the order directly, skipping the propertyChangeChecks and afterPropertyChanged
        /// calls that the ItemOrder setter makes.
        /// </summary>
        public void SetItemOrder(decimal value)
        {
            _ItemOrder = value;
        }

        public decimal ItemOrder
        {
            get { return _ItemOrder; }
            set
            {
                if (propertyChangeChecks(this, _ItemOrder, value))
                {
                    _ItemOrder = value;
                    //no recalc needed
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The group's Qty, or null when the item has no group. Total and CostTotal multiply by
        /// this Qty when the parent holds the group.
        /// </summary>
        public decimal? ItemGroupQty
        {
            get
            {
                if (ItemGroup == null)
                {
                    return null;
                }
                else
                {
                    return ItemGroup.Qty;
                }
            }
        }

        public decimal ItemGroupOrder
        {
            get
            {
                if (ItemGroup == null)
                {
                    return decimal.Zero;
                }
                else
                {
                    return ItemGroup.Order;
                }
            }
        }

        /// <summary>
        /// Combined sort key with the group order as the major part. Example: group order 2 and
        /// item order 15 give 20015.
        /// </summary>
        public decimal GroupAndItemOrder
        {
            get
            {
                return (this.ItemGroupOrder * 10000) + this.ItemOrder;
            }
        }

        public int QuoteID
        {
            get { return _QuoteID; }
            set
            {
                if (propertyChangeChecks(this, _QuoteID, value))
                {
                    _QuoteID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// ParentID is another name for QuoteID.
        /// </summary>
        public int ParentID
        {
            get { return QuoteID; }
            set { QuoteID = value; }
        }

        /// <summary>
        /// Time items show their charge-out rate, and the other item types show the marked-up unit
        /// price.
        /// </summary>
        public decimal SellEachPrice_Or_ChargeoutRate
        {
            get { if (this.ItemType == eItemType.Time) return this.ChargeOutRate_Rate; else return this.SellEachPrice; }
        }

        /// <summary>
        /// Example: a Price of 50 with a Markup of 20 gives 60. Unlike Total, this ignores
        /// UnitOfSale and item groups.
        /// </summary>
        public decimal SellEachPrice
        {
            get { return Price + (Price * Markup / 100m); }
        }

        /// <summary>
        /// Returns an empty string rather than unformatted text when the quote or its currency is
        /// missing.
        /// </summary>
        public string SellEachPriceFormatted
        {
            get
            {
                if (Quote != null && Quote.Currency != null)
                {
                    return this.SellEachPrice.ToString(Quote.Currency.DisplayFormat);
                }
                else
                {
                    return "";
                }
            }
        }

        public decimal SellPriceTotal
        {
            get { return Quantity * SellEachPrice; }
        }

        /// <summary>
        /// Edits are refused only when a parent exists, is not a draft, and lacks the CanEditQuote
        /// privilege. Draft or parentless items can always be edited.
        /// </summary>
        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                if (ParentObject != null && ParentObject.IsDraft == false && ParentObject.HasPrivs(TConst.ePriv.CanEditQuote) == false)
                {
                    throw new Core.Exceptions.NoRights("Cannot edit this Quote, you do not have the correct privileges");
                }
                return true;
            }
            catch (Core.Exceptions.NoRights e)
            {
                // Only reachable with a non-null ParentObject, because the throw sits inside that
                // check. The parent handles the error and the change is rejected by returning
                // false.
                ParentObject.HandlePrivilgeError(e);
                return false;
            }
        }

        /// <summary>
        /// Walks up the parent chain to the owning TQuote.
        /// </summary>
        public override TBase Root
        {
            get
            {
                return FindRoot(typeof(TQuote));
            }
        }

        /// <summary>
        /// Add(true) already applies the defaults when the flag is set. This call then applies the
        /// same defaults again.
        /// </summary>
        public override void Add()
        {
            Add(true);

            if (_addDefaultValues)
            {
                SetDefaultValues();
            }
        }

        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft);

            if (_addDefaultValues)
            {
                SetDefaultValues();
            }
        }
        
        /// <summary>
        /// Clears the flag for the duration of base.Add, so any call back into the Add overrides
        /// here skips SetDefaultValues. The finally block restores the flag even if the add throws.
        /// AddWithoutDefaults follows the same pattern.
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

        public void AddWithoutDefaults()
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
        /// Seeds a new item: active, a quantity of at least 1 (0.5 is raised to 1), purchase order
        /// costing from settings, and the default working hours.
        /// </summary>
        private void SetDefaultValues()
        {
            IsActive = true;

            if (_Quantity < decimal.One)
            {
                _Quantity = decimal.One;
            }

            CostFromPOItems = Settings.Purchasing.UsePOCost;

            // The times are written to the fields, so their setters do not run. CalcHrsDuration
            // must follow before RecalcTax, so that a time item's Total uses the new duration.
            _EndTime = Settings.WorkHours.DefaultEndTime;
            _StartTime = Settings.WorkHours.DefaultStartTime;
            CalcHrsDuration();
            RecalcTax(); //total updated here, and TaxAmount/TaxAmount NotRounded
        }

        /// <summary>
        /// Computed on every read, and saved as CostTotal by UpdateSpecific. Item types not covered
        /// by the switch contribute 0.
        /// </summary>
        public decimal CostTotal
        {
            get
            {
                // The purchase order total is returned as it is, before the group multiplier and
                // rounding further down.
                if (CostFromPOItems && POItems.Count > 0)
                {
                    return POItemsTotalInQuoteCurrency;
                }

                decimal decTotal = default(decimal);
                switch (ItemType)
                {
                    case eItemType.Material:
                        // Example: a Quantity of 10 with a UnitOfSale of 5 and a CostEach of 3
                        // gives 6. No markup applies to cost.
                        decTotal = Quantity / UnitOfSale * _CostEach;
                        break;
                    case eItemType.Time:
                        decTotal = WorkCostTotal + TravelCostTotal + MileageCostTotal;
                        break;
                    case eItemType.Misc:
                        // Miscellaneous cost ignores UnitOfSale. For example, a Quantity of 4 with
                        // a CostEach of 2.5 gives 10.
                        decTotal = Quantity * _CostEach;
                        break;
                }

                TItemGroup foundGroup = null;
                // The group is looked up in the parent's in-memory list only, not through the
                // cached ItemGroup, so a parent without groups leaves the total unmultiplied.
                var itemGroupParent = ParentObject as IHasGroupedItems;
                if (itemGroupParent != null)
                {
                    foundGroup = itemGroupParent.ItemGroups.Find(o => o.ID == GroupID);
                }

                if (foundGroup != null)
                {
                    return Rounding.Round(decTotal * foundGroup.Qty);
                }
                else
                {
                    return Rounding.Round(decTotal);
                }
            }
        }

        /// <summary>
        /// Sell total, recomputed on every read from the item type's fields and then scaled by the
        /// group Qty when the parent has the group. RecalcTax and UpdateSpecific both read it.
        /// </summary>
        public decimal Total
        {
            get
            {
                decimal decTotal = default(decimal);
                decimal decMarkup;
                switch (ItemType)
                {
                    case eItemType.Material:
                        // Example: a Quantity of 10 with a UnitOfSale of 5 and a Price of 4 gives
                        // 8. A Markup of 25 adds 8 / 100 × 25 = 2, giving 10.
                        decTotal = Quantity / UnitOfSale * _Price;
                        decMarkup = (decTotal / 100 * _Markup);
                        decTotal = decTotal + decMarkup;
                        break;

                    case eItemType.Time:
                        // Time items sum the three tiered charges and do not use Quantity, Price
                        // or Markup.
                        decTotal = WorkTotal + TravelTotal + MileageTotal;
                        break;

                    case eItemType.Misc:
                        // Miscellaneous items use neither UnitOfSale nor Markup.
                        decTotal = Quantity * _Price;
                        break;
                }

                TItemGroup foundGroup = null;

                if (ParentObject != null && ParentObject is IHasGroupedItems)
                {
                    foundGroup = ((IHasGroupedItems)ParentObject).ItemGroups.Find(o => o.ID == GroupID);
                }

                if (foundGroup != null)
                {
                    // Example: a line total of 10 in a group with a Qty of 3 gives 30.
                    return Rounding.Round(decTotal * foundGroup.Qty);
                }
                else
                {
                    return Rounding.Round(decTotal);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the quote or its currency is missing.
        /// </summary>
        public string TotalFormatted
        {
            get
            {
                if (Quote != null && Quote.Currency != null)
                {
                    return this.Total.ToString(Quote.Currency.DisplayFormat);
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// An ID of −1 with no read options gives an empty in-memory item, because only positive
        /// IDs are read.
        /// </summary>
        public TQuoteItem() : this(-1, eReadOptions.none) { }

        public TQuoteItem(TBase parentBaseObject) : this(-1, eReadOptions.none)
        {
            ParentObject = parentBaseObject;
        }

        public TQuoteItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _databaseTableName = DatabaseTableName;
            if (ItemID > 0)
            {
                // For a positive ID the row is loaded immediately through ReadDatabase and
                // LoadDataSpecific.
                ReadDatabase();
            }
        }
        
        #region brivoro primary clone
        /// <summary>
        /// Shallow copy
        /// </summary>
        /// <returns></returns>
        public TQuoteItem CloneShallow()
        {
            // MemberwiseClone copies the fields one for one. Cached related objects such as
            // _Quote, _Product and the _POItems list are shared with the original, and the _CACHED
            // flags keep their current values.
            return (TQuoteItem)MemberwiseClone();
        }
        #endregion

        /// <summary>
        /// Public wrappers over the base delete and undelete. DeleteMethod reports Archive as the
        /// delete method to the base class.
        /// </summary>
        public void Delete()
        {
            base.Delete();
        }

        public void Undelete()
        {
            base.Undelete();
        }

        /// <summary>
        /// Reads every row of the table without a parent. Each item's Quote is therefore loaded by
        /// QuoteID when it is first read.
        /// </summary>
        public static List<TQuoteItem> GetList()
        {
            TQuoteItem qitem = new TQuoteItem();
            List<TQuoteItem> o = new List<TQuoteItem>();


            string strSQL;
            strSQL = Sql.Format("select * from {0} ", DatabaseTableName);

            TSuperBase.DbContainer dbContainer = null;
            int MaxRecords = -1;
            try
            {
                dbContainer = GetListStart(strSQL, null, null, false);

                int i = 0;
                while (dbContainer.dataReader.Read())
                {
                    i++;
                    qitem = new TQuoteItem();
                    qitem.LoadData(dbContainer.dataReader);
                    o.Add(qitem);

                    // MaxRecords is −1, which disables the limit, because the break also requires
                    // MaxRecords to be zero or more.
                    if (i >= MaxRecords && MaxRecords >= 0)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs even when a read fails, so the container from GetListStart is always passed
                // to GetListEnd.
                GetListEnd(dbContainer, null);
            }

            return o;
        }

        /// <summary>
        /// All item types for the quote.
        /// </summary>
        public static List<TQuoteItem> GetList(TBase quote)
        {
            return GetList(quote, eItemType.All);
        }

        public static List<TQuoteItem> GetList(TBase quote, eItemType type)
        {
            TQuoteItem quoteItem = new TQuoteItem(quote);
            List<TQuoteItem> o = new List<Garrora.Data.TQuoteItem>();

            string strSQL;
            // Items come back newest ItemDate first. quote.ID is supplied as a Sql.Format
            // argument.
            strSQL = Sql.Format("select * from {0} where quoteid = {1} {!dad} order by ItemDate desc", DatabaseTableName, quote.ID);

            TSuperBase.DbContainer dbContainer = null;
            int MaxRecords = -1;
            try
            {
                dbContainer = GetListStart(strSQL, null, null, false);

                int i = 0;
                while (dbContainer.dataReader.Read())
                {
                    i++;
                    quoteItem = new TQuoteItem(quote);
                    //this is important so we can get the equip on the global scale, otherwise
                    //if is isdraft qitem will return teh same old object everytime
                    quoteItem.LoadData(dbContainer.dataReader);
                    // Setting ParentObject again after LoadData makes sure the listed item points
                    // at the quote that was passed in. Its Quote, ItemGroup and Total then use
                    // that parent's in-memory state.
                    quoteItem.ParentObject = quote;
                    o.Add(quoteItem);

                    if (i >= MaxRecords && MaxRecords >= 0)
                    {
                        break;
                    }
                }

                //LINQAble
                if (type != eItemType.All)
                {
                    //these types are required by some reports, the legacy list report uses item type .all, and they break
                    o = o.FindAll(o2 => o2.ItemType == type);
                }

            }
            finally
            {
                GetListEnd(dbContainer, null);
            }

            // FindAll keeps the order of the source list, so a filtered list is still ordered by
            // ItemDate descending.
            return o;
        }

        /// <summary>
        /// Items for one product allocation, read without a parent object, with the same unlimited
        /// read loop as GetList.
        /// </summary>
        public static List<TQuoteItem> GetListForPA(int productAllocationID)
        {
            TQuoteItem item = new TQuoteItem();
            List<TQuoteItem> o = new List<TQuoteItem>();


            string strSQL;
            strSQL = Sql.Format("select * from {0} where productallocationID = {1} {!dad} ", DatabaseTableName, productAllocationID);

            TSuperBase.DbContainer dbContainer = null;
            int MaxRecords = -1;
            try
            {
                dbContainer = GetListStart(strSQL, null, null, false);

                int i = 0;
                while (dbContainer.dataReader.Read())
                {
                    i++;
                    item = new TQuoteItem();
                    item.LoadData(dbContainer.dataReader);
                    o.Add(item);

                    if (i >= MaxRecords && MaxRecords >= 0)
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbContainer, null);
            }

            return o;
        }
        
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Time example: "Contact - start as short date - end as general date and time - plain
        /// description", with the contact part left out when the name is empty. Materials and
        /// miscellaneous items give "PartRef - plain description". Any other type gives an empty
        /// string.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var strName = "";

                switch (ItemType)
                {
                    case eItemType.Time:
                        if (!string.IsNullOrEmpty(ContactName))
                        {
                            strName += ContactName + " - ";
                        }
                        strName += StartTime.ToString("d") + " - ";
                        strName += EndTime.ToString("g") + " - ";
                        strName += Description_PlainText;
                        break;
                    case eItemType.Misc:
                    case eItemType.Material:
                        if (!string.IsNullOrEmpty(PartRef))
                        {
                            strName += PartRef + " - ";
                        }
                        strName += Description_PlainText;
                        break;
                }

                return strName;
            }
        }

        /// <summary>
        /// Builds the full column list and saves it only when something changed or a draft is being
        /// written.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            //First get the version number, and make sure it is up to date
            int TestVersion = VersionNumber;
            ArrayList values = new ArrayList();

            //Start testing
            if (SomethingChanged || isDraft)
            {
                string strItemType;
                // The text codes are the same ones LoadDataSpecific maps back. An Unknown type
                // saves as UNKNOWN, which reads back as Unknown.
                switch (ItemType)
                {
                    case eItemType.Time:
                        strItemType = "TIME";
                        break;
                    case eItemType.Material:
                        strItemType = "MATERIAL";
                        break;
                    case eItemType.Misc:
                        strItemType = "MISC";
                        break;
                    default:
                        strItemType = "UNKNOWN";
                        break;
                }
                values.Add(new TBase.columnInfo("QuoteID", QuoteID));
                values.Add(new TBase.columnInfo("LocationID", LocationID));
                values.Add(new TBase.columnInfo("Quantity", Quantity));
                values.Add(new TBase.columnInfo("UnitOfSale", UnitOfSale));
                values.Add(new TBase.columnInfo("Price", Price));
                values.Add(new TBase.columnInfo("Markup", Markup));
                values.Add(new TBase.columnInfo("StartTime", StartTime));
                values.Add(new TBase.columnInfo("EndTime", EndTime));
                values.Add(new TBase.columnInfo("WorkRate", WorkRate));
                values.Add(new TBase.columnInfo("WorkCostRate", WorkCostRate));
                values.Add(new TBase.columnInfo("TravelTime", TravelTimeDecimal));
                values.Add(new TBase.columnInfo("Mileage", Mileage));
                values.Add(new TBase.columnInfo("ChargeOutRate_Description", ChargeOutRate_Description));
                values.Add(new TBase.columnInfo("ChargeOutRate_FirstX", ChargeOutRate_FirstX));
                values.Add(new TBase.columnInfo("ChargeOutRate_FirstXRate", ChargeOutRate_FirstXRate));
                values.Add(new TBase.columnInfo("ChargeOutRate_Rate", ChargeOutRate_Rate));
                values.Add(new TBase.columnInfo("CostRate_Description", CostRate_Description));
                values.Add(new TBase.columnInfo("CostRate_FirstX", CostRate_FirstX));
                values.Add(new TBase.columnInfo("CostRate_FirstXRate", CostRate_FirstXRate));
                values.Add(new TBase.columnInfo("CostRate_Rate", CostRate_Rate));
                // These travel values are read through the getters. While TravelAtWorkRates is
                // true the work rates are saved into the travel columns, and reloading then brings
                // them back as the travel values.
                values.Add(new TBase.columnInfo("TravelChargeOutRate_Description", TravelChargeOutRate_Description));
                values.Add(new TBase.columnInfo("TravelChargeOutRate_FirstX", TravelChargeOutRate_FirstX));
                values.Add(new TBase.columnInfo("TravelChargeOutRate_FirstXRate", TravelChargeOutRate_FirstXRate));
                values.Add(new TBase.columnInfo("TravelChargeOutRate_Rate", TravelChargeOutRate_Rate));
                values.Add(new TBase.columnInfo("TravelCostRate_Description", TravelCostRate_Description));
                values.Add(new TBase.columnInfo("TravelCostRate_FirstX", TravelCostRate_FirstX));
                values.Add(new TBase.columnInfo("TravelCostRate_FirstXRate", TravelCostRate_FirstXRate));
                values.Add(new TBase.columnInfo("TravelCostRate_Rate", TravelCostRate_Rate));
                values.Add(new TBase.columnInfo("TravelAtWorkRates", TravelAtWorkRates));
                values.Add(new TBase.columnInfo("MileageChargeOutRate_Description", MileageChargeOutRate_Description));
                values.Add(new TBase.columnInfo("MileageChargeOutRate_FirstX", MileageChargeOutRate_FirstX));
                values.Add(new TBase.columnInfo("MileageChargeOutRate_FirstXRate", MileageChargeOutRate_FirstXRate));
                values.Add(new TBase.columnInfo("MileageChargeOutRate_Rate", MileageChargeOutRate_Rate));
                values.Add(new TBase.columnInfo("MileageCostRate_Description", MileageCostRate_Description));
                values.Add(new TBase.columnInfo("MileageCostRate_FirstX", MileageCostRate_FirstX));
                values.Add(new TBase.columnInfo("MileageCostRate_FirstXRate", MileageCostRate_FirstXRate));
                values.Add(new TBase.columnInfo("MileageCostRate_Rate", MileageCostRate_Rate));
                values.Add(new TBase.columnInfo("ItemOrder", ItemOrder));
                values.Add(new TBase.columnInfo("ItemType", strItemType));
                values.Add(new TBase.columnInfo("ItemDate", ItemDate));
                values.Add(new TBase.columnInfo("ContactID", ContactID));
                values.Add(new TBase.columnInfo("PartRef", PartRef));
                // Description is stored in the Description_HTML column. LoadDataSpecific reads it
                // from the same column.
                values.Add(new TBase.columnInfo("Description_HTML", Description));
                values.Add(new TBase.columnInfo("Description_PlainText", Description_PlainText));
                values.Add(new TBase.columnInfo("Description_Formatted", Description_Formatted));
                values.Add(new TBase.columnInfo("CostEach", CostEach));
                values.Add(new TBase.columnInfo("CostRate", CostRate));
                // CostTotal and Total are computed at save time, so the columns hold the totals as
                // they stand when the item is saved.
                values.Add(new TBase.columnInfo("CostTotal", CostTotal));
                values.Add(new TBase.columnInfo("TaxCodeID", TaxCodeID));
                values.Add(new TBase.columnInfo("TaxRate", TaxRate));
                values.Add(new TBase.columnInfo("TaxAmount", TaxAmount));
                values.Add(new TBase.columnInfo("TaxAmountNotRounded", TaxAmountNotRounded));
                values.Add(new TBase.columnInfo("v3Total", v3Total));
                values.Add(new TBase.columnInfo("Total", Total));
                values.Add(new TBase.columnInfo("ProductID", ProductID));
                values.Add(new TBase.columnInfo("CostFromPOItem", CostFromPOItems));
                values.Add(new TBase.columnInfo("CommissionRate", CommissionRate));
                values.Add(new TBase.columnInfo("IsActive", IsActive));
                values.Add(new TBase.columnInfo("StatusClassificationID", StatusClassificationID));
                values.Add(new TBase.columnInfo("HoursDurationDecimal", HoursDurationDecimal));

                values.Add(new TBase.columnInfo("OutwardTravelStartTime", OutwardTravelStartTime));
                values.Add(new TBase.columnInfo("OutwardTravelEndTime", OutwardTravelEndTime));
                values.Add(new TBase.columnInfo("ReturnTravelStartTime", ReturnTravelStartTime));
                values.Add(new TBase.columnInfo("ReturnTravelEndTime", ReturnTravelEndTime));

                values.Add(new TBase.columnInfo("OutwardTravelDate", OutwardTravelDate));
                values.Add(new TBase.columnInfo("ReturnTravelDate", ReturnTravelDate));
                values.Add(new TBase.columnInfo("GroupID", GroupID));
                values.Add(new TBase.columnInfo("SupplierID", SupplierID));

                // DoUpdate can change TestVersion through ref. The new version and the returned ID
                // are then stored on the object.
                int newID = DoUpdate(values, ref TestVersion, isDraft);
                //Set the new version number
                VersionNumber = TestVersion;
                ID = newID;
            }

        }

        /// <summary>
        /// Reads at most the first row. A null reader from ReadDbRow leaves the object untouched.
        /// </summary>
        protected override void ReadDatabase()
        {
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
                    // The reader and the connection are closed even when LoadData throws.
                    dr.Close();
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// Fills the fields directly, so no setter runs. There are no change notifications, no tax
        /// recalculation and no cache clearing, and the stored tax values are kept as read.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            string strItemType = "";

            try
            {
                _QuoteID = AssignValue(_QuoteID, dr["QuoteID"]);
                _LocationID = AssignValue(_LocationID, dr["LocationID"]);
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                _Quantity = AssignValue(_Quantity, dr["Quantity"]);
                _Price = AssignValue(_Price, dr["Price"]);
                _Markup = AssignValue(_Markup, dr["Markup"]);
                _UnitOfSale = AssignValue(_UnitOfSale, dr["UnitOfSale"]);
                // Same floor of 1 as the UnitOfSale property, applied at load time.
                if (_UnitOfSale <= 0)
                {
                    _UnitOfSale = 1;
                }
                _Total = AssignValue(_Total, dr["Total"]);
                _PartRef = AssignValue(_PartRef, dr["PartRef"]);
                _Description = AssignValue(_Description, dr["Description_HTML"]);
                _Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
                _WorkRate = AssignValue(_WorkRate, dr["WorkRate"]);
                _WorkCostRate = AssignValue(_WorkCostRate, dr["WorkCostRate"]);
                _StartTime = AssignValue(_StartTime, dr["StartTime"]);
                _EndTime = AssignValue(_EndTime, dr["EndTime"]);
                _TravelTime = AssignValue(_TravelTime, dr["TravelTime"]);
                _Mileage = AssignValue(_Mileage, dr["Mileage"]);
                _CostEach = AssignValue(_CostEach, dr["CostEach"]);
                _CostRate = AssignValue(_CostRate, dr["CostRate"]);
                _CostTotal = AssignValue(_CostTotal, dr["CostTotal"]);
                _TaxCodeID = AssignValue(_TaxCodeID, dr["TaxCodeID"]);
                _TaxRate = AssignValue(_TaxRate, dr["TaxRate"]);
                _TaxAmount = AssignValue(_TaxAmount, dr["TaxAmount"]);
                _TaxAmountNotRounded = AssignValue(_TaxAmountNotRounded, dr["TaxAmountNotRounded"]);
                _ProductID = AssignValue(_ProductID, dr["ProductID"]);
                _v3Total = AssignValue(_v3Total, dr["v3Total"]);
                _ItemOrder = AssignValue(_ItemOrder, dr["ItemOrder"]);
                _ItemDate = AssignValue(_ItemDate, dr["ItemDate"]);

                strItemType = AssignValue(strItemType, dr["ItemType"]);
                // Codes other than the three known ones load as Unknown. Total, CostTotal and
                // DisplayName then fall through their switches to 0 or an empty string.
                switch (strItemType)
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
                        //should never occur
                        break;
                }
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
                _CostFromPOItem = AssignValue(_CostFromPOItem, dr["CostFromPOItem"]);
                _CommissionRate = AssignValue(_CommissionRate, dr["CommissionRate"]);
                _IsActive = AssignValue(_IsActive, dr["IsActive"]);
                _StatusClassificationID = AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);

                // Rows without a stored duration derive it from the StartTime and EndTime loaded
                // above, so those two must be read first.
                if (dr["HoursDurationDecimal"] == DBNull.Value)
                {
                    CalcHrsDuration();
                }
                else
                {
                    _HoursDurationDecimal = AssignValue(_HoursDurationDecimal, dr["HoursDurationDecimal"]);
                }
                _OutwardTravelStartTime = AssignValue(_OutwardTravelStartTime, dr["OutwardTravelStartTime"]);
                _OutwardTravelEndTime = AssignValue(_OutwardTravelEndTime, dr["OutwardTravelEndTime"]);
                _ReturnTravelStartTime = AssignValue(_ReturnTravelStartTime, dr["ReturnTravelStartTime"]);
                _ReturnTravelEndTime = AssignValue(_ReturnTravelEndTime, dr["ReturnTravelEndTime"]);
                _OutwardTravelDate = AssignValue(_OutwardTravelDate, dr["OutwardTravelDate"]);
                _ReturnTravelDate= AssignValue(_ReturnTravelDate, dr["ReturnTravelDate"]);
                _GroupID = AssignValue(_GroupID, dr["GroupID"]);
                _SupplierID = AssignValue(_SupplierID, dr["SupplierID"]);

            }
            catch (IndexOutOfRangeException ex)
            {
                // A missing column surfaces as IndexOutOfRangeException and is passed to
                // MissingColumnError. Fields after the missing column keep their previous values.
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        /// <summary>
        /// Both names are read once from TConst.ObjectMetadata, by this type, when the class is
        /// initialised.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TQuoteItem)].DatabaseTable;

        public static string FriendlyName = TConst.ObjectMetadata[typeof(TQuoteItem)].FriendlyName;

        /// <summary>
        /// Creates one index named QuoteIDIndex over QuoteID and the four listed flag columns,
        /// built by TSQLBuild.BuildIndexSQL and run through Sql.Execute.
        /// </summary>
        public static void CreateIndexes()
        {
            string[] Columns = (new string[]{
                "[QuoteID]",
                "[Archived]",
                "[Deleted]",
                "[__Draft]",
                "[Queued]"});
            Sql.Execute(TSQLBuild.BuildIndexSQL(DatabaseTableName, "QuoteIDIndex", Columns));
        }
    }


}
