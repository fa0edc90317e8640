/*
 * Wraps one line that may need purchasing, either a bare item with a product code or an item tied
 * to a product. It works out which supplier to buy from, how many purchase units, at what cost and
 * in what currency, for a purchase order or a purchase invoice according to the mode. Related
 * records (order, invoice, supplier, currencies, product location) are loaded lazily from their
 * IDs and cached behind public _CACHED flags. Assigning SupplierCompanyID is the central step: it
 * reloads supplier part code, purchase unit and cost, recomputes the purchase quantity, picks the
 * purchase currency and converts the cost into it, then fires OnSupplierIDChanged.
 */
using Garrora.Data;
using Core.Exceptions;
using Garrora.Printing;
using System;
using System.Collections.Generic;
using Garrora.Interfaces;
using Garrora.HTMLParser;

namespace Garrora.ThingCreator {
    public class ProductContainer {

        private string _Description;
        public string Description { get { return _Description; } }

        public bool Hidden { get; set; }

        #region "CurrentInfoPLLID"

        /// <summary>
        /// PO mode takes the currency from the linked order; any other mode takes it from the
        /// linked invoice.
        /// </summary>
        private ePOPICreateMode _mode;

        private int _CurrentInfoPLLID;
        public int CurrentInfoPLLID {
            get { return _CurrentInfoPLLID; }
            set 
            {
                // Clearing the flag before storing the ID makes the next read of CurrentInfoPLL
                // load the location for the new ID.
                CurrentInfoPLL_CACHED = false;
                _CurrentInfoPLLID = value; 
            }
        }

        #endregion

        #region "POID"

        private int _POID;
        public int POID {
            get { return _POID; }
            set {
                PO_CACHED = false;
                _POID = value;
            } 
        }

        public bool PO_CACHED;
        private TPurchaseOrder _PO;
        public TPurchaseOrder PO {
            get {
                // Loaded once per ID change. An ID of zero or less, or a missing record, caches
                // null, so later reads do not reload until POID is set again or PO_CACHED is
                // cleared.
                if (PO_CACHED == false) {
                    _PO = null;

                    try {
                        if (POID > 0) {
                            _PO = new TPurchaseOrder(POID, TBase.eReadOptions.Archived);
                        }
                    } catch (Core.Exceptions.RecordNotFoundException recordNotFoundException) {
                        _PO = null;
                    }

                    PO_CACHED = true;
                }
                return _PO;
            }
        }

        #endregion

        #region "PIID"

        private int _PIID;
        public int PIID {
            get { return _PIID; }
            set {
                PI_CACHED = false;
                _PIID = value;
            }
        }

        public bool PI_CACHED;
        private TPurchaseInvoice _PI;
        public TPurchaseInvoice PI {
            get {
                // Same pattern as PO: archived records are allowed, and null is cached when PIID
                // is not positive or the record is missing.
                if (PI_CACHED == false) {
                    _PI = null;

                    try {
                        if (PIID > 0) {
                            _PI = new TPurchaseInvoice(PIID, TBase.eReadOptions.Archived);
                        }
                    } catch (Core.Exceptions.RecordNotFoundException recordNotFoundException) {
                        _PI = null;
                    }

                    PI_CACHED = true;
                }
                return _PI;
            }
        }

        #endregion

        public string PONum {
            get {
                if (PO != null) {
                    return PO.PONumber.ToString();
                }
                return "<New>";
            }
        }

        public string PINum {
            get {
                if (PI != null) {
                    return PI.InvoiceRef.ToString();
                }
                return "<New>";
            }
        }

        public bool CurrentInfoPLL_CACHED;
        private TProductLocation _CurrentInfoPLL;
        public TProductLocation CurrentInfoPLL {
            get {
                if (CurrentInfoPLL_CACHED == false) {
                    _CurrentInfoPLL = null;

                    try {
                        if (CurrentInfoPLLID > 0) {
                            _CurrentInfoPLL = new TProductLocation(CurrentInfoPLLID, TBase.eReadOptions.Archived);
                        }

                        if (_CurrentInfoPLL != null) {
                            // The loaded location's ProductID is replaced with the wrapped item's
                            // ProductID before caching; this happens on every reload.
                            _CurrentInfoPLL.ProductID = ItemWithProduct.ProductID; // NB set physical product ID.
                        }

                    } catch (RecordNotFoundException recordNotFoundException) {
                        _CurrentInfoPLL = null;
                    }

                    CurrentInfoPLL_CACHED = true;
                }
                return _CurrentInfoPLL;
            }
        }

        /// <summary>
        /// True only for a positive ordered quantity; a null quantity (no IHasPOItems item) or zero
        /// gives false.
        /// </summary>
        public bool PreviouslyOrdered {
            get {
                if (PreviouslyOrderedQty.HasValue) {
                    if (PreviouslyOrderedQty.Value > 0) {
                        return true;
                    }
                }
                return false;
            }
        }
        
        /// <summary>
        /// Null when there is no item or the item does not implement IHasPOItems; otherwise the
        /// ordered quantity that interface reports.
        /// </summary>
        public decimal? PreviouslyOrderedQty {
            get {
                if (Item != null) {
                    if (Item is IHasPOItems) {
                        IHasPOItems hasPOI = (IHasPOItems)Item;
                        return hasPOI.OrderedQty;
                    } else {
                        return null;
                    }
                } else {
                    return null;
                }
            }
        }

        private TBase _Item; // materialjoblogaevent
        public TBase Item {
            get {
                return this._Item;
            }
        }

        // NB This may be TJobLogAction
        private IHasProduct _ItemWithProduct; // materialjoblogaevent
        public IHasProduct ItemWithProduct {
            get {
                return this._ItemWithProduct;
            }
        }

        /// <summary>
        /// Null unless there is a product of type Stock, in which case the product's available
        /// quantity is returned.
        /// </summary>
        public decimal? StockLevel {
            get {
                // NB this was never affected by MaterialStocksOnly flag setting.
                if (_ItemWithProduct == null) {
                    return null;
                }
                if (_ItemWithProduct.Product == null) {
                    return null;
                }
                if (_ItemWithProduct.Product.ProductType != TProduct.eProductType.Stock) { 
                    // NB This is purely for display purposes so we can display the Quantity In Stock in Material Purchase Editor
                    return null;
                }
                return _ItemWithProduct.Product.AvailableQuantity;
            }
        }

        /// <summary>
        /// Copies the current AllocationDefecit into CachedAllocationDefecit; the copy stays fixed
        /// until CalcAlloc runs again.
        /// </summary>
        public void CalcAlloc(){
            CachedAllocationDefecit = AllocationDefecit;
        }

        public decimal? CachedAllocationDefecit { get; set; }

        public decimal? AllocationDefecit {
            get {
                decimal? retVal = null;
                if (_ItemWithProduct != null) {
                    if (_ItemWithProduct.Product != null) {
                        retVal = _ItemWithProduct.Product.AllocationDefecit;
                    }
                }
                return retVal;
            }
        }

        public decimal? WaitingIncomingDelivery {
            get {
                decimal? retVal = null;
                if (_ItemWithProduct != null) {
                    if (_ItemWithProduct.Product != null) {
                        retVal = _ItemWithProduct.Product.WaitingIncomingDelivery;
                    }
                }
                return retVal;
            }
        }

        private string _ProductCode;
        /// <summary>
        /// Without an item-with-product, the code given to the constructor is returned. With one,
        /// the product's code is returned, or null if the product is not loaded.
        /// </summary>
        public string ProductCode {
            get { // NB TJobLogAction does not IHasProduct
                if (ItemWithProduct == null) {
                    return this._ProductCode;
                }
                if (ItemWithProduct.Product == null) {
                    return null;
                }
                return ItemWithProduct.Product.ProductCode;
            }
        }

        public delegate void SupplierIDChangedDelegate();
        /// <summary>
        /// Invoked at the end of every SupplierCompanyID assignment, including one that sets the
        /// same ID.
        /// </summary>
        public SupplierIDChangedDelegate OnSupplierIDChanged;

        /// <summary>
        /// Resets purchase details to product defaults: the supplier code becomes the product code
        /// and the purchase unit equals the unit of sale, then quantity and currency are worked
        /// out. Runs when no product supplier record matches, and from the constructor for items
        /// without a product. In the constructor case value is null, so the supplier ID already
        /// stored is kept.
        /// </summary>
        private void _postSetSupplier(int? value = null) {

            this._SupplierProductCode = this.ProductCode;
            this._UnitOfPurchase = this._UnitOfSale;


            // Might as well now copy the stuff that used to be done in load, and 
            // change dependent props here.

            if (ItemWithProduct == null || Settings.Purchasing.IgnoreAvailableQtyWhenCreatingPOPI) {
                // Number of purchase units, truncated. For example, UnitOfSale 1, SalesQuantity 10
                // and UnitOfPurchase 4 give 10 / 4 = 2.5, truncated to 2. With a product and the
                // setting off, available stock is subtracted first.
                _PurchaseQuantity = Math.Truncate(this.UnitOfSale * this.SalesQuantity / this.UnitOfPurchase);

            } else {
                _PurchaseQuantity = Math.Truncate(this.UnitOfSale * (this.SalesQuantity - ItemWithProduct.Product.AvailableQuantity) / this.UnitOfPurchase);

            }

            if (ItemWithProduct != null) {
                // Rounds up when truncation leaves a shortfall against sales units less available
                // stock. With 10 sold, 3 available and packs of 4, 7 / 4 = 1.75 truncates to 1,
                // and 1 × 4 = 4 < 7 bumps it to 2.
                if (_PurchaseQuantity * this.UnitOfPurchase < this.UnitOfSale * (this.SalesQuantity - ItemWithProduct.Product.AvailableQuantity)) {
                    _PurchaseQuantity = _PurchaseQuantity + 1;
                }
            }

            // More stock than needed gives a negative count: (10 − 15) / 4 = −1.25 truncates to
            // −1, which is clamped to 0.
            if (_PurchaseQuantity < 0) {
                _PurchaseQuantity = 0;
            }

            if (value.HasValue) {
                this._SupplierCompanyID = value.GetValueOrDefault();
                Supplier_CACHED = false;
            }
            // With no order loaded, the supplier's currency becomes the purchase currency; with an
            // order, the order's currency is used instead. Either way the cost is converted from
            // PreviousCurrency.
            if (_mode == ePOPICreateMode.PO) {
                if (Supplier != null && Supplier.Currency != null && PO == null) {
                    _PurchaseCurrencyID = Supplier.Currency.ID;
                    PurchaseCurrency_CACHED = false;
                    _CostPrice = ConvertCostPrice(_CostPrice, Supplier.Currency);
                } else if (PO != null) {
                    _PurchaseCurrencyID = PO.CurrencyID;
                    PurchaseCurrency_CACHED = false;
                    _CostPrice = ConvertCostPrice(_CostPrice, PO.Currency);
                }
            } else {
                if (Supplier != null && Supplier.Currency != null && PI == null) {
                    _PurchaseCurrencyID = Supplier.Currency.ID;
                    PurchaseCurrency_CACHED = false;
                    _CostPrice = ConvertCostPrice(_CostPrice, Supplier.Currency);
                } else if (PI != null) {
                    _PurchaseCurrencyID = PI.CurrencyID;
                    PurchaseCurrency_CACHED = false;
                    _CostPrice = ConvertCostPrice(_CostPrice, PI.Currency);
                }
            }
        }

        private int _SupplierCompanyID;
        /// <summary>
        /// Setting a different ID looks up the product's supplier record for it, including deleted
        /// ones. A match supplies part code, purchase unit and stored cost. No match falls back to
        /// product defaults through _postSetSupplier, and an item without a product only takes the
        /// supplier's or document's currency. The ID is stored and OnSupplierIDChanged fires even
        /// when the value is unchanged.
        /// </summary>
        public int SupplierCompanyID {
            get { return _SupplierCompanyID; }
            set {
                if (_SupplierCompanyID != value) {
                    if (this.ItemWithProduct != null) {
                        TProductSupplier tProductSupplier = this.ItemWithProduct.Product.ProductSuppliersIncludingDeleted.Find(delegate(TProductSupplier o) { return o.SupplierID == value; });
                        if (tProductSupplier != null) {

                            this._SupplierProductCode = tProductSupplier.PartRef;
                            this._UnitOfPurchase = tProductSupplier.UnitOfPurchase;

                            this._CostPrice = tProductSupplier.CostPriceStored;


                            // A supplier record with no purchase unit is treated as a unit of one,
                            // so the divisions below do not divide by zero.
                            if (_UnitOfPurchase == 0) {
                                _UnitOfPurchase = 1;
                            }

                            if (Settings.Purchasing.IgnoreAvailableQtyWhenCreatingPOPI) {
                                this._PurchaseQuantity = Math.Truncate(this.UnitOfSale * this.SalesQuantity / this.UnitOfPurchase);

                            } else {
                                this._PurchaseQuantity = Math.Truncate(this.UnitOfSale * (this.SalesQuantity - this.ItemWithProduct.Product.AvailableQuantity) / this.UnitOfPurchase);

                            }

                            if (this._PurchaseQuantity * this.UnitOfPurchase < this.UnitOfSale * (this.SalesQuantity - ItemWithProduct.Product.AvailableQuantity)) {
                                this._PurchaseQuantity = this._PurchaseQuantity + 1;
                            }

                            if (this._PurchaseQuantity < 0) {
                                this._PurchaseQuantity = 0;
                            }

                            // The supplier record's currency is used only when no order is loaded;
                            // an existing order's currency takes precedence, and the stored cost
                            // is converted into whichever currency is chosen.
                            if (_mode == ePOPICreateMode.PO) {
                                if (tProductSupplier.Currency != null && PO == null) {
                                    _PurchaseCurrencyID = tProductSupplier.Currency.ID;
                                    PurchaseCurrency_CACHED = false;
                                    _CostPrice = ConvertCostPrice(_CostPrice, tProductSupplier.Currency);

                                } else if (PO != null) {
                                    _PurchaseCurrencyID = PO.CurrencyID;
                                    PurchaseCurrency_CACHED = false;
                                    _CostPrice = ConvertCostPrice(_CostPrice, PO.Currency);

                                }

                            } else {
                                if (tProductSupplier.Currency != null && PI == null) {
                                    _PurchaseCurrencyID = tProductSupplier.Currency.ID;
                                    PurchaseCurrency_CACHED = false;
                                    _CostPrice = ConvertCostPrice(_CostPrice, tProductSupplier.Currency);

                                } else if (PI != null) {
                                    _PurchaseCurrencyID = PI.CurrencyID;
                                    PurchaseCurrency_CACHED = false;
                                    _CostPrice = ConvertCostPrice(_CostPrice, PI.Currency);

                                }

                            }

                        } else { // reset to product defaults
                            _postSetSupplier(value);
                        }
                    } else { // not a phys prod item
                        // Items without a product have no supplier record to consult, so only the
                        // supplier and currency change: the cost is converted and the quantity is
                        // left as it is.
                        _SupplierCompanyID = value;
                        Supplier_CACHED = false;
                        if (_mode == ePOPICreateMode.PO) {
                            if (Supplier != null && PO == null) {
                                _PurchaseCurrencyID = Supplier.Currency.ID;
                                PurchaseCurrency_CACHED = false;
                                _CostPrice = ConvertCostPrice(_CostPrice, Supplier.Currency);

                            } else if (PO != null) {
                                _PurchaseCurrencyID = PO.CurrencyID;
                                PurchaseCurrency_CACHED = false;
                                _CostPrice = ConvertCostPrice(_CostPrice, PO.Currency);

                            }

                        } else {
                            if (Supplier != null && PI == null) {
                                _PurchaseCurrencyID = Supplier.Currency.ID;
                                PurchaseCurrency_CACHED = false;
                                _CostPrice = ConvertCostPrice(_CostPrice, Supplier.Currency);

                            } else if (PI != null) {
                                _PurchaseCurrencyID = PI.CurrencyID;
                                PurchaseCurrency_CACHED = false;
                                _CostPrice = ConvertCostPrice(_CostPrice, PI.Currency);

                            }

                        }
                    }
                }
                _SupplierCompanyID = value;
                Supplier_CACHED = false;
                if (OnSupplierIDChanged != null) {
                    OnSupplierIDChanged();
                }
            }
        }

        /// <summary>
        /// Converts costPrice from PreviousCurrency into toCurrency and makes toCurrency the new
        /// PreviousCurrency, so repeated supplier changes convert from the last currency used. A
        /// currency with ID -1 is replaced by the default currency. Nothing is converted when no
        /// previous currency is set or the two compare equal.
        /// </summary>
        private decimal ConvertCostPrice(decimal costPrice, TCurrency toCurrency) {
            if (toCurrency.ID == -1) {
                toCurrency = TCurrency.DefaultCurrency;
            }
            if (PreviousCurrency != null) {
                if (PreviousCurrency != toCurrency) {

                    //in case PreviousCurrency is different to the currency of the supplier, we do our conversion using a currency factor
                    costPrice = Utils.ConvertBetweenCurrencies(costPrice, PreviousCurrency, toCurrency);
                    _PreviousCurrencyID = toCurrency.ID;
                    PreviousCurrency_CACHED = false;
                }
            }
            return costPrice;
        }

        public bool Supplier_CACHED;
        private TCompany _Supplier;
        public TCompany Supplier {
            get {
                if (Supplier_CACHED == false) {
                    _Supplier = null;

                    try {
                        // A missing company record leaves null cached, the same as an ID of zero.
                        if (_SupplierCompanyID > 0) {
                            _Supplier = new TCompany(_SupplierCompanyID, TBase.eReadOptions.Archived);
                        }
                    } catch (RecordNotFoundException recordNotFoundException) {
                    }
                    Supplier_CACHED = true;
                }
                return _Supplier;
            }
        }

        private string _SupplierProductCode;
        public string SupplierProductCode {
            get { return _SupplierProductCode; }
            set { this._SupplierProductCode = value; }
        }

        private bool _Include;
        public bool Include {
            get { return _Include; }
            set { this._Include = value; }
        }

        private decimal _CostPrice;
        public decimal CostPrice {
            get { return this._CostPrice; }
            set { this._CostPrice = value; }
        }

        /// <summary>
        /// Divides purchase units by the purchase unit size before pricing, with zero treated as
        /// one. For example, PurchaseQuantity 8, UnitOfPurchase 4 and CostPrice 2.50 give 8 / 4 ×
        /// 2.50 = 5.00. A zero cost returns 0 directly.
        /// </summary>
        public decimal TotalCostPrice {
            get {
                int unitOfPurchase = UnitOfPurchase;
                if (unitOfPurchase == 0)
                    unitOfPurchase = 1;
                if (CostPrice != 0)
                    return PurchaseQuantity / unitOfPurchase * CostPrice;
                else
                    return 0;
            }
        }

        private decimal _PurchaseQuantity;
        public decimal PurchaseQuantity {
            get { return _PurchaseQuantity; }
            set {
                // Negative quantities are stored as 0.
                if (value < 0) {
                    this._PurchaseQuantity = 0;
                } else {
                    this._PurchaseQuantity = value;
                }
            }
        }

        private int _PreviousCurrencyID;
        public int PreviousCurrencyID {
            get { return _PreviousCurrencyID; }
            set { this._PreviousCurrencyID = value; }
        }

        public bool PreviousCurrency_CACHED;
        private TCurrency _PreviousCurrency;
        public TCurrency PreviousCurrency {
            get {
                if (PreviousCurrency_CACHED == false) {
                    // Loaded only for a positive ID. The PreviousCurrencyID setter does not clear
                    // PreviousCurrency_CACHED, so callers that change the ID must clear the flag
                    // themselves, as ConvertCostPrice does.
                    if (PreviousCurrencyID > 0) {
                        _PreviousCurrency = new TCurrency(PreviousCurrencyID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    }

                    PreviousCurrency_CACHED = true;
                }
                return _PreviousCurrency;
            }
        }

        private int _PurchaseCurrencyID;
        public int PurchaseCurrencyID {
            get { return _PurchaseCurrencyID; }
            set { this._PurchaseCurrencyID = value; }
        }

        public bool PurchaseCurrency_CACHED;
        private TCurrency _PurchaseCurrency;
        public TCurrency PurchaseCurrency {
            get {
                if (PurchaseCurrency_CACHED == false) {
                    if (PurchaseCurrencyID > 0) {
                        _PurchaseCurrency = new TCurrency(PurchaseCurrencyID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    }

                    PurchaseCurrency_CACHED = true;
                }
                return _PurchaseCurrency;
            }
        }

        /// <summary>
        /// Total units sold, e.g. a quantity of 3 at a unit of sale of 6 gives 18.
        /// </summary>
        public decimal TotalSalesUnits {
            get {
                return SalesQuantity * UnitOfSale;
            }
        }

        private decimal _SalesQuantity;
        public decimal SalesQuantity {
            get { return this._SalesQuantity; }
            set { this._SalesQuantity = value; }
        }

        private int _UnitOfPurchase;
        public int UnitOfPurchase {
            get {
                return this._UnitOfPurchase;
            }
            set {
                this._UnitOfPurchase = value;
            }
        }

        private int _UnitOfSale;
        public int UnitOfSale {
            get { return _UnitOfSale; }
            set { _UnitOfSale = value; }
        }

        public ProductContainer(TBase item, string productCode, decimal qty, int unitOfSale, ePOPICreateMode mode, int? supplierID)
            : base() {
            __Construct(item, null, productCode, qty, unitOfSale, mode, supplierID);
        }

        public ProductContainer(TBase item, IHasProduct itemWithProduct, decimal qty, int unitOfSale, ePOPICreateMode mode)
            : base() {
                __Construct(item, itemWithProduct, "", qty, unitOfSale, mode, null);
        }

        /// <summary>
        /// Sales quantity and unit of sale are stored before any supplier is assigned, because the
        /// SupplierCompanyID setter and _postSetSupplier compute the purchase quantity from them.
        /// </summary>
        private void __Construct(TBase item, IHasProduct itemWithProduct, string productCode, decimal qty, int unitOfSale, ePOPICreateMode mode, int? supplierID) {
            _mode = mode;

            this._Item = item;
            this._ItemWithProduct = itemWithProduct;
            
            this._SalesQuantity = qty;

            this._UnitOfSale = unitOfSale;

            this._Include = true;

            // Without a product, the given product code is kept, along with the cost each for
            // material items. The supplier ID is stored directly and purchase details are reset to
            // defaults.
            if (itemWithProduct == null) {
                _ProductCode = productCode;
                if (item is IMaterialItem) {
                    IMaterialItem mi = (IMaterialItem)item;
                    _CostPrice = mi.CostEach;
                }
                this._SupplierCompanyID = supplierID.GetValueOrDefault();
                _postSetSupplier();
            } else {
                this._Description = TParseFunctions.GetPlainText(itemWithProduct.Description, TParseFunctions.ePlainTextFormatting.CommaLineBreaks);
                
                this._ProductCode = "";

                bool gotOne = false;
                // A supplier already on the item is tried first; an ID of zero or less counts as
                // none and falls through to the product's suppliers.
                if (item is IItemHasSupplier) {
                    this.SupplierCompanyID = ((IItemHasSupplier)item).SupplierID;
                    gotOne = ((IItemHasSupplier)item).SupplierID > 0;
                }
                // A single supplier is used as it is. With several, the one marked default is
                // used, or none if none is marked. With no suppliers, the purchase unit equals the
                // unit of sale and there is no supplier code.
                if (!gotOne) {
                    if (itemWithProduct.Product.ProductSuppliers.Count == 1) {
                        this.SupplierCompanyID = itemWithProduct.Product.ProductSuppliers[0].SupplierID;
                    } else if (itemWithProduct.Product.ProductSuppliers.Count > 1) {
                        // check for preferred product in that case.
                        TProductSupplier tProductSupplier = itemWithProduct.Product.ProductSuppliers.Find(delegate(TProductSupplier o) { return o.IsDefault; });
                        {
                            if (tProductSupplier != null) {
                                this.SupplierCompanyID = tProductSupplier.SupplierID;
                            }
                        }
                    } else {
                        this.UnitOfPurchase = this.UnitOfSale;
                        this.SupplierProductCode = "";

                    }
                }

            }

        }

    }

}
