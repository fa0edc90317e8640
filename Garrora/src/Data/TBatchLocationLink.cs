/*
 * Models one stock record: a quantity of one product's batch held at one product location. It
 * creates such records together with their batch and an opening stock movement, adjusts available
 * stock, and lists records through several SQL queries. Physical, dispatched and adjustment
 * figures are not stored on the object; they are summed from the record's stock allocations, which
 * load once and are then cached behind a _CACHED flag, as are the batch, product and location
 * lookups. Every save goes through UpdateSpecific, which writes the columns and then recomputes
 * the stored stock totals for the whole product and each of its locations.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Core.Exceptions;


namespace Garrora.Data
{
    /// <summary>
    /// Among the members declared here, only AvailableQuantity carries DataMember, so data-contract
    /// serialization of this class includes no other member from this file.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class TBatchLocationLink : TBase
    {
        /// <summary>
        /// Both values are read once, when the type initialises, from the metadata entry keyed by
        /// this type. The two overrides below hand them to the base class.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TBatchLocationLink)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TBatchLocationLink)].FriendlyName;

        /// <summary>
        /// Null means "not set yet". The getter then seeds it from AvailableQuantity.
        /// </summary>
        private decimal? _ForManualAllocDisplayMaxToAllocate = null;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }

        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        private int _ProductID;
        private int _ProductLocationID;

        /// <summary>
        /// Defaults are zero. A BatchID of zero means no batch, and the Batch getter only loads
        /// when the ID is above zero.
        /// </summary>
        private decimal _AvailableQuantity = new decimal(0);
        private decimal _OriginalQuantity = new decimal(0);
        private int _BatchID = new int();

        private string _BINRef;

        /// <summary>
        /// Once Batch_CACHED is true, the Batch getter returns this field as it is, null included,
        /// without reading again.
        /// </summary>
        private TBatch _Batch;
        [
          GarroraCacheFlag()
        ]
        public bool Batch_CACHED = false;

        /// <summary>
        /// The stock-take values exist only in memory. UpdateSpecific does not write them and
        /// LoadDataSpecific does not read them.
        /// </summary>
        private decimal _StockTakeAvailableQty = new decimal(0);
        private decimal? _StockTakePhysicalQty = null;
        /// <summary>
        /// Replaces the allocation list with the caller's list, newest DateAdded first, and marks
        /// it cached so StockAllocations does not query. A null list makes OrderByDescending throw.
        /// </summary>
        public void PatchInStockStuff(List<TStockAllocation> stockAllocations)
        {
            _StockAllocations = stockAllocations.OrderByDescending(o => o.DateAdded).ToList();
            StockAllocations_CACHED = true;
        }

        /// <summary>
        /// Holds the most that may be allocated manually, clamped so it never exceeds
        /// AvailableQuantity. For example, with 10 available, setting 12 stores 10 and setting -3
        /// stores 0.
        /// </summary>
        public decimal ForManualAllocDisplayMaxToAllocate
        {
            get
            {
                // Seeded only on the first read. A later change to AvailableQuantity does not move
                // a value that is already stored.
                if (!_ForManualAllocDisplayMaxToAllocate.HasValue)
                    _ForManualAllocDisplayMaxToAllocate = AvailableQuantity;
                return _ForManualAllocDisplayMaxToAllocate.Value;
            }
            set
            {
                if (value > AvailableQuantity)
                    value = AvailableQuantity;
                else if (value < 0)
                    value = 0;
                _ForManualAllocDisplayMaxToAllocate = value;
            }
        }

        /// <summary>
        /// Returns null when there is no batch or the batch's expiry year is 1900 or earlier. A
        /// DateTime.MinValue expiry (year 1) therefore reads as no expiry.
        /// </summary>
        public DateTime? ExpiryDate
        {
            get
            {
                if (Batch != null)
                {
                    if (Batch.ExpiryDate.Year > 1900)
                        return Batch.ExpiryDate;
                }

                return null;
            }
        }
        /// <summary>
        /// Returns an empty string rather than null when no batch resolves.
        /// </summary>
        public string BatchRef
        {
            get
            {
                if (Batch == null)
                    return "";

                return Batch.BatchRef;
            }
        }

        public string SerialNo
        {
            get
            {
                if (Batch == null)
                    return "";

                return Batch.SerialNo;
            }
        }

        /// <summary>
        /// Loads lazily with the Active read option, and only when _BatchID is above zero. A
        /// missing batch is cached as null until BatchID changes.
        /// </summary>
        public TBatch Batch
        {
            get
            {
                if (!Batch_CACHED)
                {
                    if (_BatchID > 0)
                    {
                        _Batch = new TBatch(_BatchID, TBase.eReadOptions.Active);
                    }
                    Batch_CACHED = true;
                }
                return _Batch;
            }
            set
            {
                // Acts only when both the new value and the loaded batch are non-null. Assigning
                // null, or assigning while no batch is loaded, changes nothing; the creation paths
                // attach a batch through BatchID instead.
                if (value != null && _Batch != null && propertyChangeChecks(this, _Batch.ID, value.ID))
                {
                    _Batch = value;
                    _BatchID = value.ID;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int BatchID
        {
            get { return _BatchID; }
            // Dropping the cached batch and clearing the flag makes the next read of Batch reload
            // for the new ID.
            set { if (propertyChangeChecks(this, _BatchID, value)) { _BatchID = value; Batch_CACHED = false; _Batch = null; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        public decimal StockTakeAvailableQty
        {
            get { return _StockTakeAvailableQty; }
            set { if (value < 0) value = 0; _StockTakeAvailableQty = value; }
        }
        /// <summary>
        /// Counted quantity minus computed physical quantity. For example, 8 counted against 10
        /// physical gives -2. Returns null until a count has been entered.
        /// </summary>
        public decimal? StockTakeDifferncePhysical
        {
            get
            {
                if (StockTakePhysicalQty == null)
                    return null;
                return (decimal)StockTakePhysicalQty - this.PhysicalQuantity;
            }
        }
        public decimal? StockTakePhysicalQty
        {
            get { return _StockTakePhysicalQty; }
            set 
            {
                // Null passes through unchanged, because lifted comparisons with null are false. A
                // negative count becomes 0.
                if (value < 0) value = 0;
                // The floor is the part of physical stock that is not available. For example,
                // physical 10 and available 7 give a floor of 3, so entering 1 stores 3. When the
                // floor is negative, the zero clamp already covers it.
                var adjusted = (this.PhysicalQuantity - this.AvailableQuantity);
                if (value < adjusted) value = adjusted;
                _StockTakePhysicalQty = value;

            }
        }

        public int ProductID
        {
            get { return _ProductID; }
            set
            {
                // A change drops the cached product, so the next read of Product loads the new
                // one.
                if (propertyChangeChecks(this, _ProductID, value))
                {
                    _ProductID = value;
                    _Product = null;
                    Product_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public string ProductCategory
        {
            get
            {
                // Returns an empty string when either the product or its category is missing.
                if (Product == null || Product.ProductCategory == null)
                    return "";
                return Product.ProductCategory.Description;
            }
        }
        public string ProductCode
        {
            get
            {
                if (Product == null)
                    return "";
                return Product.ProductCode;
            }
        }
        public string ProductDescription
        {
            get
            {
                if (Product == null)
                    return "";

                return Product.Description;
            }
        }

        private TProduct _Product;
        [
          GarroraCacheFlag()
        ]
        public bool Product_CACHED = false;
        /// <summary>
        /// A product that is not found is cached as null and not retried. Any exception other than
        /// RecordNotFoundException propagates, and the cache flag then stays false.
        /// </summary>
        public TProduct Product
        {
            get
            {
                if (!Product_CACHED)
                {
                    _Product = null;
                    try
                    {
                        if (ProductID > 0)
                            _Product = new TProduct(ProductID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (RecordNotFoundException rnfex)
                    {
                        //swallow.
                    }

                    Product_CACHED = true;
                }
                return _Product;
            }
        }
      

        [
          DatabaseFieldName("BINRef")
        ]
        public string BINRef
        {
            get { return _BINRef; }
            set { if (propertyChangeChecks(this, _BINRef, value)) { _BINRef = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        public int ProductLocationID
        {
            get { return _ProductLocationID; }
            set { if (propertyChangeChecks(this, _ProductLocationID, value)) { _ProductLocationID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        private TProductLocation _ProductLocation;
        [
          GarroraCacheFlag()
        ]
        public bool ProductLocation_CACHED = false;

        /// <summary>
        /// Uses the Archived read option and copies this record's ProductID onto the loaded
        /// location. It is cached separately from Location below, which uses a different read
        /// option.
        /// </summary>
        public TProductLocation ProductLocation
        {
            get
            {
                if (!ProductLocation_CACHED)
                {
                    _ProductLocation = null;
                    // With no location ID nothing is read, and null is cached.
                    if (ProductLocationID > 0)
                    {
                        try
                        {
                            _ProductLocation = new TProductLocation(ProductLocationID, eReadOptions.Archived);
                            if (_ProductLocation != null)
                            {
                                _ProductLocation.ProductID = ProductID;
                            }
                        }
                        catch (RecordNotFoundException rnfex)
                        {
                            //swallow
                        }
                    }
                    ProductLocation_CACHED = true;
                }
                return _ProductLocation;
            }
        }

        /// <summary>
        /// The value depends on the valuation setting. BasePrice mode prices physical stock at the
        /// product's base price. Otherwise it uses last cost, unless the last-cost rate is zero;
        /// that case returns null and avoids dividing by zero.
        /// </summary>
        [
            GarroraReportOptions(true, true, "Physical Stock Value")
        ]
        public decimal? PhysicalStockValueCalculated
        {
            get
            {
                if (Product == null)
                {
                    return null;
                }
                else
                {
                    if (Settings.Products.StockValuationMode == Settings.Products.eStockValuationMode.BasePrice)
                    {
                        // Multiplies BasePrice by PhysicalQuantity, then passes the result to
                        // ConvertBetweenExchangeRates with the product's currency and rate and the
                        // default currency's ID and rate.
                        return Utils.ConvertBetweenExchangeRates(
                                                    Product.BasePrice * this.PhysicalQuantity,
                                                    Product.CurrencyID,
                                                    Product.Currency.ExchangeRate,
                                                    TCurrency.DefaultCurrency.ID,
                                                    TCurrency.DefaultCurrency.ExchangeRate);

                    }
                    else
                    {
                        // Stock purchase an no value
                        if (Product.LastCostExchangeRate == 0)
                            return null;

                        // Divides last cost by its exchange rate and rounds to 4 places before
                        // multiplying. For example, LastCost 12 at rate 1.5 gives 8.0000; with 5
                        // physical that is 40, which is then converted to the default currency.
                        return Utils.ConvertBetweenExchangeRates(
                        Garrora.Utilities.Rounding.Round(Product.LastCost / Product.LastCostExchangeRate, 4)
                        * this.PhysicalQuantity,
                        Product.CurrencyID,
                        Product?.Currency.ExchangeRate ?? 1,
                        TCurrency.DefaultCurrency.ID,
                        TCurrency.DefaultCurrency.ExchangeRate);
                    }
                }
            }
        }

        /// <summary>
        /// Derived on every read, and its first read loads the stock allocations. For example,
        /// original 100, dispatched 30 and adjustments 5 give 65. Adjustments are stored with
        /// negated sign, so an adjustment of -4 raises physical stock by 4.
        /// </summary>
        public decimal PhysicalQuantity
        {
            get
            {
                return + this.OriginalQuantity - this.DispatchedQuantity - this.AdjustmentQuantity;
            }
        }

        [System.Runtime.Serialization.DataMember]
        public decimal AvailableQuantity
        {
            get { return _AvailableQuantity; }
            // Stored rather than derived. AdjustStockLevel keeps it in step with adjustment
            // allocations, and the creation paths start it equal to the original quantity.
            set { if (propertyChangeChecks(this, _AvailableQuantity, value)) { _AvailableQuantity = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        public decimal OriginalQuantity
        {
            // Has no public setter. Only SetOriginalQuantity in the creation paths and
            // LoadDataSpecific change the field.
            get { return _OriginalQuantity; }
        }

        public decimal DispatchedQuantity
        {
            get
            {
                decimal d = 0;
                // Counts only allocations flagged OutgoingStock, and sums their DispatchedQuantity
                // rather than their Quantity.
                foreach (TStockAllocation sa in this.StockAllocations)
                {
                    if (sa.OutgoingStock)
                        d += sa.DispatchedQuantity;
                }

                return d;
            }
        } 

        public decimal AdjustmentQuantity
        {
            get
            {
                decimal d = 0;
                // Counts only allocations flagged Adjustment and sums their signed Quantity.
                // AdjustStockLevel stores the negated difference there.
                foreach (TStockAllocation sa in this.StockAllocations)
                {
                    if (sa.Adjustment)
                        d += sa.Quantity;
                }

                return d;
            }
        }




        private List<TStockAllocation> _StockAllocations;
        [
          GarroraCacheFlag()
        ]
        public bool StockAllocations_CACHED = false;
        public List<TStockAllocation> StockAllocations
        {
            get
            {
                // Loads all allocations for this record's ID once. Clearing
                // StockAllocations_CACHED, as AdjustStockLevel does, forces a reload on the next
                // read.
                if (!(StockAllocations_CACHED))
                {
                    _StockAllocations = TStockAllocation.GetList(ID);
                    StockAllocations_CACHED = true;
                }
                return _StockAllocations;
            }
        }

        public string LocationDescription
        {
            get
            {
                // Returns placeholder text rather than null when the location cannot be loaded.
                if (Location == null)
                    return "<location not found!>";
                return Location.Description;
            }
        }

        private TProductLocation _Location;
        [
          GarroraCacheFlag()
        ]
        public bool Location_CACHED = false;
        public TProductLocation Location
        {
            get
            {
                // Unlike ProductLocation, this reads even when ProductLocationID is not positive,
                // and it uses Any_USE_WITH_CARE. Not-found is cached as null.
                if (!Location_CACHED)
                {
                    try
                    {
                        _Location = new TProductLocation(ProductLocationID, eReadOptions.Any_USE_WITH_CARE);
                        _Location.ProductID = ProductID;
                    }
                    catch (RecordNotFoundException rnfex)
                    {
                        //swallow.
                        _Location = null;
                    }
                    Location_CACHED = true;
                }
                return _Location;
            }
        }

        /// <summary>
        /// Chains with ID -1, so no database read happens.
        /// </summary>
        public TBatchLocationLink()
            : this(-1, eReadOptions.Any_USE_WITH_CARE)
        {

        }

        public TBatchLocationLink(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // History is turned off for every instance. A positive ID triggers an immediate read
            // through ReadDatabase.
            _keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Convenience form: a new batch with no serial or dates, no foreign links, zero currency
        /// and unit, not goods inward, no BIN reference, and the fixed reason "Stock added
        /// manually".
        /// </summary>
        public TBatchLocationLink(int productID, int productLocationID, string batchName, decimal quantity)
            : this(productID, productLocationID, batchName, "", null, null, quantity, "Stock added manually", "", 0, "", 0, 0, 0, false, "", null, "")
        {
        }


        /// <summary>
        /// Persists three records through local instances, in order: the batch, then the link, then
        /// the opening allocation. Each later record needs the ID of the one saved before it. The
        /// fields of the instance being constructed are not set here.
        /// </summary>
        public TBatchLocationLink(int productID, int productLocationID, string batchName, string serial, DateTime? expiryDate, DateTime? receivedDate,
                                                        decimal quantity, string stockAllocationText, 
                                                        string foreignParentTable, int foreignParentID, string foreignItemTable, int foreignItemID,
                                                        int POCurrencyID, int unitOfPurchase, bool isGoodsInward, string BINRef, TBatch existingBatch,
                                                        string carrier)
        {
            //do the batch
            TBatch tbat;

            // An existing batch is reused as passed, without being updated. A new batch is saved
            // with locking off and SomethingChanged forced true, and its expiry and received dates
            // are set only when supplied.
            if (existingBatch != null)
            {
                tbat = existingBatch;
            }
            else
            {
                tbat = new TBatch();
                tbat.UseLockingForThisObject = false;
                tbat.Add();
                tbat.SomethingChanged = true;
                tbat.BatchRef = batchName;
                tbat.SerialNo = serial;
                tbat.Carrier = carrier;
                if (expiryDate.HasValue)
                    tbat.ExpiryDate = (DateTime)expiryDate;
                if (receivedDate.HasValue)
                    tbat.ReceivedDate = (DateTime)receivedDate;
                tbat.Update();
            }

            //do the batch location link.
            TBatchLocationLink tbll = new TBatchLocationLink();
            tbll.UseLockingForThisObject = false;
            tbll.Add(false);
            tbll.ProductID = productID;
            tbll.ProductLocationID = productLocationID;
            tbll.BINRef = BINRef;
            tbll.AvailableQuantity = quantity;
            // Set before Update so that UpdateSpecific writes the OriginalQuantity column.
            tbll.SetOriginalQuantity(quantity);
            // tbat.ID is available here because the batch was saved above.
            tbll.BatchID = tbat.ID;
            // This save also runs ProductStockLevelDirtywrite for the product, before the opening
            // allocation below exists.
            tbll.Update();

            //do the stock movement
            TStockAllocation tsa = new TStockAllocation();
            tsa.UseLockingForThisObject = false;
            tsa.Add(false);
            tsa.Reason = stockAllocationText;
            // The allocation is created after the link is saved, so it can take the link's ID.
            tsa.BatchLocationLinkID = tbll.ID;
            // Stored negated: receiving 50 records an allocation of -50, the same sign convention
            // used in CreateBatch and AdjustStockLevel.
            tsa.Quantity = quantity * -1;  // make them into decspatches.
            tsa.ForeignParentTable = foreignParentTable;
            tsa.ForeignParentID = foreignParentID;
            tsa.ForeignItemTable = foreignItemTable;
            tsa.ForeignItemID = foreignItemID;
            tsa.PurchaseCurrencyID = POCurrencyID;
            tsa.UnitOfPurchase = unitOfPurchase;
            tsa.GoodsInward = isGoodsInward;
            tsa.Update();
        }


        /// <summary>
        /// Private, so only the creation paths in this class can seed the original quantity.
        /// </summary>
        private void SetOriginalQuantity(decimal originalQuantity)
        {
            _OriginalQuantity = originalQuantity;
        }


        public static void AdjustStockLevel(int batchLocationLinkID, decimal newAvailableQuantity)
        {
            // Supplies the default reason text.
            AdjustStockLevel(batchLocationLinkID, newAvailableQuantity, "Stock quantity adjustment");
        }
        public static void AdjustStockLevel(int batchLocationLinkID, decimal newAvailableQuantity, string reason)
        {
            // Loads the record with the Active read option. The difference is the signed change
            // wanted: current 10 and target 14 give +4, which is recorded as an allocation of -4
            // flagged Adjustment.
            TBatchLocationLink tbll = new TBatchLocationLink(batchLocationLinkID, eReadOptions.Active);

            decimal difference = newAvailableQuantity - tbll.AvailableQuantity;

            // Only a negative target is rejected. The check runs before locking, so nothing is
            // written when it fails.
            if (newAvailableQuantity < 0)
                throw (new Core.Exceptions.ProductStockAdjustmentError("Cannot modify available batch quantity to less then currently allocated quantity"));

            // Captured before the change so that the audit text can show both the old and the new
            // figure.
            string originalQuantity = tbll.AvailableQuantity.ToString();

            // If the lock is not obtained, the method returns without writing anything and without
            // throwing.
            if (tbll.Lock())
            {
                //do the stock movement
                TStockAllocation tsa = new TStockAllocation();
                tsa.Add();
                tsa.Reason = reason;
                tsa.BatchLocationLinkID = tbll.ID;
                tsa.Quantity = difference * -1;  // make them into decspatches.
                tsa.Adjustment = true;
                tsa.Update();

                //make sure quantity record is correct on BatchQuantity.
                tbll.StockAllocations_CACHED = false;
                // Adding the difference leaves AvailableQuantity equal to newAvailableQuantity.
                tbll.AvailableQuantity += difference;
                tbll.Update();

                // The audit entry is keyed to this table and the link ID, with the reason included
                // in the text.
                TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Stock, "Available stock quantity manually changed from " + originalQuantity + " to " + tbll.AvailableQuantity.ToString() + " (reason=" + reason + ")", null, DatabaseTableName, batchLocationLinkID, "");
            }
        }

        public static void CreateBatch(
            int productID, int productLocationID,
            decimal batchQty,
            string batchRef,
            DateTime batchDate,
            string BINRef)
        {
            // Defaults the reason to "Manually created batch" and the serial to empty.
            CreateBatch(productID, productLocationID, batchQty, batchRef, batchDate, BINRef, "Manually created batch", "");
        }

        public static void CreateBatch(
        int productID, int productLocationID,
        decimal batchQty,
        string batchRef,
        DateTime batchDate,
        string BINRef,
            string serial)
        {
            CreateBatch(productID, productLocationID, batchQty, batchRef, batchDate, BINRef, "Manually created batch", serial);
        }


        public static void CreateBatch(
        int productID, int productLocationID,
        decimal batchQty,
        string batchRef,
        DateTime batchDate,
        string BINRef,
        string reason, string serial)
        {
            // Passes no expiry date.
            CreateBatch(productID, productLocationID, batchQty, batchRef, batchDate, BINRef, reason, serial, null);
        }

        public static void CreateBatch(
            int productID, int productLocationID,
            decimal batchQty,
            string batchRef,
            DateTime batchDate,
            string BINRef,
        string reason, string serial, DateTime? expiryDate)
        {
            // Passes -1 as the stock-take ID, so no stock take is set, and discards both created
            // objects.
            TBatchLocationLink _;
            TStockAllocation __;
            CreateBatch(productID, productLocationID, batchQty, batchRef, batchDate, BINRef, reason, serial, expiryDate, -1, out __, out _);
        }

        /// <summary>
        /// Main creation path. The link is added first but saved last. Before that save, the new
        /// allocation is appended to its StockAllocations list, so the DispatchedQuantity and
        /// AdjustmentQuantity columns written by UpdateSpecific already include it.
        /// </summary>
        public static void CreateBatch(
            int productID, int productLocationID,
            decimal batchQty,
            string batchRef,
            DateTime batchDate,
            string BINRef,
            string reason, string serial, DateTime? expiryDate, int stockTakeID, out TStockAllocation createdSA, out TBatchLocationLink createdBLL)
        {
            //do the batchLocationLink
            TBatchLocationLink tbll = new TBatchLocationLink();
            tbll.Add();
            tbll.ProductID = productID;
            tbll.ProductLocationID = productLocationID;
            tbll.BINRef = BINRef;

            //do the batch
            TBatch tbat = new TBatch();
            // The batch is saved before the link takes its ID.
            tbat.Add();
            tbat.BatchRef = batchRef;
            tbat.ReceivedDate = batchDate;
            tbat.SerialNo = serial;
            if (expiryDate.HasValue)
                tbat.ExpiryDate = (DateTime)expiryDate;

            tbat.Update();

            tbll.BatchID = tbat.ID;
            // The original and available quantities both start at the batch quantity.
            tbll.SetOriginalQuantity(batchQty);
            tbll.AvailableQuantity = batchQty;
            createdBLL = tbll;

            //do the stock movement
            TStockAllocation tsa = new TStockAllocation();
            tsa.Add();
            tsa.Reason = reason;
            tsa.BatchLocationLinkID = tbll.ID;
            // Stored negated, the same as in the constructor path.
            tsa.Quantity = batchQty * -1;  // make them into decspatches.
            // Only a positive ID links the allocation to a stock take; the -1 passed by the
            // shorter overloads leaves it unset.
            if (stockTakeID > 0)
                tsa.StockTakeID = stockTakeID;
            tsa.Update();

            createdSA = tsa;

            tbll.StockAllocations.Add(tsa);

            // Saving the link here also recomputes the product's stock totals through
            // UpdateSpecific.
            tbll.Update();

            // The audit entry uses tbll.ID after the save.
            TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Stock, "Manual batch entry ref:" + batchRef + " qty:" + batchQty.ToString(), null, DatabaseTableName, tbll.ID, "");

        }

        public static List<TBatchLocationLink> GetListForJobItem(int jobItemID)
        {
            // Finds links reached through a stock allocation whose link row points at the job item
            // table and ID. DISTINCT collapses links that several allocations share.
            string SQL = "select distinct BatchLocationLink.* from " +
                        "BatchLocationLink, StockAllocation, StockAllocationlink " +
                        "where StockAllocation.ID = StockAllocationlink.StockAllocationID " +
                        "and BatchLocationLink.ID = StockAllocation.BatchLocationLinkID " +
                        "and ForeignTable = '{0}' " +
                        "and ForeignID = {1} ";

            // {0} receives the job item table name and {1} the job item ID.
            SQL = Sql.Format(SQL, TJobItem.DatabaseTableName, jobItemID);
            return GetList(SQL);
        }

        public static List<TSuperBase> GetSearchListSQL_ProductLocationStockSearch(string SQL)
        {
            // Turns a link query into distinct product locations keyed on location ID plus product
            // ID, kept in first-seen order. Links whose Location does not resolve are skipped.
            List<TSuperBase> items = new List<TSuperBase>();
            List<TBatchLocationLink> tbll = GetList(SQL);
            List<TProductLocation> tpls = new List<TProductLocation>();

            foreach (TBatchLocationLink bll in tbll)
            {
                // Reading bll.Location loads one location per link, with ProductID copied from
                // that link, which is what this match compares.
                if (tpls.Find(o => o.ID == bll.ProductLocationID && o.ProductID == bll.ProductID) == null
                    && bll.Location != null)
                {
                    tpls.Add(bll.Location);
                }
            }

            foreach (TProductLocation tpl in tpls)
                items.Add(tpl);

            return items;
        }

        public static List<TBatchLocationLink> GetList(int productID)
        {
            // A quantity and location of zero disable both filters, so every link for the product
            // is returned.
            return GetList(productID, 0, 0);
        }
        public static List<TBatchLocationLink> GetList(int productID, decimal quantity)
        {
            return GetList(productID, quantity, 0);
        }

        public static List<TBatchLocationLink> GetListByProductID(int productID)
        {
            // The {!dad} token is expanded by Sql.Format together with the table name passed to
            // it.
            string SQL =
                "select BatchLocationLink.* from BatchLocationLink " +
                "where BatchLocationLink.ProductID = {0} " +
                "{!dad} ";

            SQL = Sql.Format(SQL, true, "BatchLocationLink", productID);

            return GetList(SQL);
        }

        public static List<TBatchLocationLink> GetListByLocationID(int locationID)
        {
            string SQL =
                "select BatchLocationLink.* from BatchLocationLink " +
                "where BatchLocationLink.ProductLocationID = {0} " +
                "{!dad} ";

            SQL = Sql.Format(SQL, true, "BatchLocationLink", locationID);

            return GetList(SQL);
        }

        /// <summary>
        /// A quantity above zero keeps only links whose AvailableQuantity is strictly greater. A
        /// quantity of 5 excludes a link holding exactly 5.
        /// </summary>
        public static List<TBatchLocationLink> GetList(int productID, decimal quantity, int locationID)
        {
            string SQL =
                "select BatchLocationLink.* from ProductLocation, BatchLocationLink ";

            SQL += "where BatchLocationLink.ProductLocationID = ProductLocation.ID ";
            SQL += "and BatchLocationLink.ProductID = {0} ";

            if (quantity > 0)
                SQL += "and AvailableQuantity > {1} ";

            if (locationID > 0)
                SQL += "and ProductLocation.ID = {2} ";

            SQL += "{!deleted} {!draft} ";

            // All three values are always passed, even when their placeholders were left out of
            // the text. The {!deleted} and {!draft} tokens are resolved against ProductLocation.
            SQL = Sql.Format(SQL, true, "ProductLocation", productID, quantity, locationID);

            return GetList(SQL);
        }
        // locationID can be zero searches all Product Locations

        public static List<TBatchLocationLink> GetListOfLocationsAllocatedFrom(string itemTableName, int itemID)
        {
            // Follows the item table's ProductAllocationID to the product allocation, then to its
            // stock allocations, then to their links. Without DISTINCT, a link appears once for
            // each matching allocation.
            string SQL = "";

            string PATable = TProductAllocation.DatabaseTableName;
            string SATable = TStockAllocation.DatabaseTableName;
            string BLLTable = DatabaseTableName;

            SQL += "select " + BLLTable + ".* from ";
            SQL += "((" + itemTableName + " INNER JOIN " + PATable + " ON " + itemTableName + ".[ProductAllocationID] = " + PATable + ".[ID]) ";
            SQL += " INNER JOIN " + SATable + " ON " + SATable + ".[ProductAllocationID] = " + PATable + ".[ID]) ";
            SQL += " INNER JOIN " + BLLTable + " ON " + BLLTable + ".ID=StockAllocation.BatchLocationLinkID ";

            SQL += " WHERE " + itemTableName + ".[ID] = " + itemID.ToString() + " ";

            // No arguments are passed, so only the formatter's own processing applies to the built
            // text.
            SQL = Sql.Format(SQL);

            return GetList(SQL);
        }

        public static List<TBatchLocationLink> GetList()
        {
            // Returns every row of the table with no deleted or draft filter.
            string SQL = Sql.Format("select * from {0} ", DatabaseTableName);

            return GetList(SQL);
        }

        /// <summary>
        /// Running per-location totals, keyed in ProductStockLevelDirtywrite by ProductLocationID.
        /// </summary>
        class StockLocationWrapper
        {
            public decimal AvailableQuantity;
            public decimal OriginalQty;
            public decimal DispatchedQuantity;
            public decimal AdjustmentQty;
            public decimal PhysicalQty;
        }

        /// <summary>
        /// Recomputes the stored stock figures for one product and each of its locations.
        /// Product-wide available and physical values come from the product's calculated
        /// properties; dispatched is derived from sums over its links.
        /// </summary>
        public static void ProductStockLevelDirtywrite(int ProductID)
        {
            try
            {
                TProduct tp = new TProduct(ProductID, eReadOptions.Any_USE_WITH_CARE);
                if (tp != null)
                {
                    var Totals = new Dictionary<int, StockLocationWrapper>();
                   

                    var productLocationQuantities = TProductLocationQuantity.GetList(ProductID);

                    decimal availableQty = tp.AvailableQuantityCalculated;
                    decimal physicalQty =  tp.PhysicalQuantityCalculated;
                    decimal adjQt = 0;
                    decimal origQt = 0;
                    // The setting chooses between two link collections of the product; the two
                    // loop bodies below are identical.
                    if (Settings.Products.OptimisedProductDetailStock)
                    {
                        foreach (TBatchLocationLink bll in tp.BatchLocationLinksIncludingMissingLocations_PreloadedSAs)
                        {
                            adjQt += bll.AdjustmentQuantity;
                            origQt += bll.OriginalQuantity;

                            // A location with no entry yet gets a zeroed wrapper before its sums
                            // are added.
                            if (!Totals.ContainsKey(bll.ProductLocationID))
                                Totals[bll.ProductLocationID] = new StockLocationWrapper();

                            Totals[bll.ProductLocationID].AdjustmentQty += bll.AdjustmentQuantity; ;
                            Totals[bll.ProductLocationID].OriginalQty += bll.OriginalQuantity; ;
                            Totals[bll.ProductLocationID].AvailableQuantity += bll.AvailableQuantity; ;
                            Totals[bll.ProductLocationID].PhysicalQty += bll.PhysicalQuantity; ;
                        }
                    }
                    else
                    {
                        foreach (TBatchLocationLink bll in tp.BatchLocationLinksIncludingMissingLocations)
                        {
                            adjQt += bll.AdjustmentQuantity;
                            origQt += bll.OriginalQuantity;

                            if (!Totals.ContainsKey(bll.ProductLocationID))
                                Totals[bll.ProductLocationID] = new StockLocationWrapper();

                            Totals[bll.ProductLocationID].AdjustmentQty += bll.AdjustmentQuantity; ;
                            Totals[bll.ProductLocationID].OriginalQty += bll.OriginalQuantity; ;
                            Totals[bll.ProductLocationID].AvailableQuantity += bll.AvailableQuantity; ;
                            Totals[bll.ProductLocationID].PhysicalQty += bll.PhysicalQuantity; ;
                         }
                    }
                    // For example, original 100, adjustments -4 and physical 70 give 100 - (-4) -
                    // 70 = 34 dispatched.
                    decimal dispQty = origQt - adjQt - physicalQty;

                    foreach (var item in Totals)
                    {
                        // Per location, dispatched is derived the same way as the product total,
                        // from that location's sums.
                        item.Value.DispatchedQuantity = item.Value.OriginalQty - item.Value.AdjustmentQty - item.Value.PhysicalQty;
                        var productLocationQuantity = productLocationQuantities.Find(l => l.ProductLocationID == item.Key);
                        // A location with no quantity row yet gets a new one, added for this
                        // product and location.
                        if (productLocationQuantity == null)
                        {
                            productLocationQuantity = new TProductLocationQuantity();
                            productLocationQuantity.ProductID = tp.ID;
                            productLocationQuantity.ProductLocationID = item.Key;
                            productLocationQuantity.Add();
                        }
                        // Locking is turned off before each update.
                        productLocationQuantity.UseLockingForThisObject = false;
                        productLocationQuantity.AvailableQuantity = item.Value.AvailableQuantity;
                        productLocationQuantity.PhysicalQuantity = item.Value.PhysicalQty;
                        productLocationQuantity.DispatchedQuantity = item.Value.DispatchedQuantity;
                        productLocationQuantity.Update();

                    }



                    // Invariant culture keeps a decimal point in the SQL text, so 12.5 is not
                    // written as "12,5" under a comma-decimal culture.
                    Sql.Execute(Sql.Format("update product set [AvailableQuantity] = {0}, [PhysicalQuantity] = {1}, [DispatchedQuantity] = {2} where ID = {3}", availableQty.ToString(CultureInfo.InvariantCulture), physicalQty.ToString(CultureInfo.InvariantCulture), dispQty.ToString(CultureInfo.InvariantCulture), ProductID));
                    tp.UseLockingForThisObject = false;//this function maybe used while the product is locked. Stop an exception.
                    // Refreshes the loaded product with the same three figures just written
                    // directly to its row.
                    tp.RefreshStockQuantities(availableQty, physicalQty, dispQty);
                    tp.ClaculatedPCNProperties();
                    tp.FireAnyPropertyChangeNotifications();
                }
            }
            catch (RecordNotFoundException notFound)
            {
                //swallow here, there are SQL that join products & locations that sometimes resolve to products that aren't un deleted yet. 
            }
        }

        ////any changes made to the  object will be written to the database.
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Writes only when something changed or a draft is being saved. DispatchedQuantity and
            // AdjustmentQuantity are computed from the allocations at this point, which loads
            // them.
            ArrayList cols = new ArrayList();
            int verNum = this.VersionNumber;

            if (this.SomethingChanged || isDraft)
            {
                cols.Add(new columnInfo("ProductID", ProductID));
                cols.Add(new columnInfo("ProductLocationID", ProductLocationID));
                cols.Add(new columnInfo("AvailableQuantity", this.AvailableQuantity));
                cols.Add(new columnInfo("OriginalQuantity", this.OriginalQuantity));
                cols.Add(new columnInfo("DispatchedQuantity", this.DispatchedQuantity));
                cols.Add(new columnInfo("AdjustmentQuantity", this.AdjustmentQuantity));
                cols.Add(new columnInfo("BatchID", this.BatchID));
                cols.Add(new columnInfo("BINRef", this.BINRef));

                // DoUpdate returns the record ID and updates the version number through the ref
                // argument.
                ID = DoUpdate(cols, ref verNum, isDraft);
                VersionNumber = verNum;

                // Every real save recomputes stock for the whole product, walking all of its
                // links.
                if (ProductID > 0)
                    ProductStockLevelDirtywrite(ProductID);
            }
        }

        private static List<TBatchLocationLink> GetList(string sqlText)
        {
            TBatchLocationLink tb = new TBatchLocationLink();


            List<TBatchLocationLink> items = new List<TBatchLocationLink>();

            TSuperBase.DbContainer db = new TSuperBase.DbContainer();
            // recLimit stays -1, so the loop reads every row.
            int recLimit = -1;
            try
            {
                // A null reader yields an empty list. The finally block still calls GetListEnd, so
                // the reader is released on every exit path.
                db = TSuperBase.GetListStart(sqlText, null, null, false);
                if (db.dataReader == null) { return items; }
                int i = 0;
                while (db.dataReader.Read())
                {
                    i++;
                    tb = new TBatchLocationLink();
                    tb.LoadData(db.dataReader);
                    items.Add(tb);
                    if ((recLimit > -1) && i >= recLimit)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(db);
            }
            return items;
        }

        //Used to Delete object.
        protected override eDeleteMethod DeleteMethod() { ; return eDeleteMethod.Archive; }

        // LOADBASEDATA     Load the database data into variables.

        //used to load general variables for this object (not class specific)
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Only stored columns are loaded. Dispatched and adjustment figures are written but
            // never read back, because they are derived from allocations on demand. A missing
            // column is reported through MissingColumnError.
            try
            {
                _ProductID = AssignValue(_ProductID, dr["ProductID"]);
                _ProductLocationID = AssignValue(_ProductLocationID, dr["ProductLocationID"]);
                _AvailableQuantity = AssignValue(_AvailableQuantity, dr["AvailableQuantity"]);
                _OriginalQuantity = AssignValue(_OriginalQuantity, dr["OriginalQuantity"]);
                _BatchID = AssignValue(_BatchID, dr["BatchID"]);
                _BINRef = AssignValue(_BINRef, dr["BINRef"]);

            }
            catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
        }
    }
}
