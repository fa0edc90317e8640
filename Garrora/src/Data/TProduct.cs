/*
 * Models a product record: its stored price, cost, weight, tax, nominal and stock columns, related
 * lists that load on first read (documents, suppliers, batches, allocations, orders), and the
 * rules that turn trade, customer and customer-category price lists into a selling price.
 * Persisted setters all go through propertyChangeChecks and afterPropertyChanged. Price setters
 * keep SellPrice and Markup consistent through RecalculateSellPriceOrMarkup. Each related list is
 * cached behind a public *_CACHED flag that callers clear to force a reload. LoadDataSpecific
 * fills the fields from a data reader, and UpdateSpecific writes them back and then saves each
 * related list that was loaded; static helpers copy a product onto sales, purchase order and
 * purchase invoice items, and the nested StaticHelpers run bulk stock maintenance.
 */
using Garrora.Accounting;
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Reflection;
using System.Text;
using Garrora.Utilities;
using Garrora.Components;
using System.Collections;
using Garrora.Search;
using System.Runtime.Serialization;
using Core;
using Garrora.Interfaces;
using Core.Exceptions;
using System.Collections.Generic;
using System.Linq;
using Garrora.Attributes;

namespace Garrora.Data
{
    /// <summary>
    /// All products in a database, sent or recieved. By adding new fields it will be added in draft mode automaticly.
    /// </summary>
    /// <remarks>
    /// Database table is {Product: ID, ProductCategoryID, CurrencyID, Description, WeightValue, WeightUnit,
    /// ProductType, BasePrice, Factor, EachPrice, NettPrice, TaxCodeID, Barcode, Deleted, __Draft, ArchivedBySystem, ArchivedBySync, ArchivedByUser, QBListID}
    /// </remarks>
    [DataContract]
    public class TProduct : TBase, IHasBarcode, IIsLinkable, IHasDocuments, IHasDefaultDocument,
        IHasNotes, IIsGenericSearchable, IHasClassifications, IIsSyncable, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IHasContactSyncEntries
    {
        //////////////////////////////////////////////////////////////////////////
        // Static Extra Stuff
        //////////////////////////////////////////////////////////////////////////
        #region
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProduct)].DatabaseTable;
        /// <summary>
        /// Both static names are read from TConst.ObjectMetadata when the type is first
        /// initialised. GetDatabaseTableName and GetObjectFriendlyName return them, and the static
        /// list queries build their table references from DatabaseTableName.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TProduct)].FriendlyName;
        #endregion
        #region
        // various weight values
        public enum eProductWeightUnit
        {
            /// <summary>
            /// Members are stored by name: UpdateSpecific writes WeightUnit.ToString() and
            /// LoadDataSpecific compares the stored text against each member name, falling back to
            /// kg. Renaming a member therefore makes existing rows load as kg.
            /// </summary>
            g, kg, oz, lb, tonne, ton
        }
        /// <summary>
        /// Containing various weight values and properties to use for calculations
        /// </summary>
        public class ProductWeight
        {
            /// <summary>
            /// Unit of weight
            /// </summary>
            public eProductWeightUnit WeightUnit { get; set; }
            /// <summary>
            /// Weight value
            /// </summary>
            public decimal WeightValue { get; set; }

            /// <summary>
            /// Converts the Weight Value to kg
            /// </summary>
            public decimal Kilograms
            {
                // Converts by unit and returns kg, and any unit not matched below, unchanged. For
                // example 500 g gives 0.5, 2 lb gives 2 × 0.45359237 = 0.90718474, and 3 tonne
                // gives 3000.
                get
                {
                    if (WeightUnit == eProductWeightUnit.g)
                    {   //gram to kilogram
                        return WeightValue / 1000;
                    }
                    else if (WeightUnit == eProductWeightUnit.lb)
                    {   //pound to kilogram
                        return WeightValue * (decimal)0.45359237;
                    }
                    else if (WeightUnit == eProductWeightUnit.oz)
                    {   //ounce to kilo
                        return WeightValue * (decimal)0.028349523125;
                    }
                    else if (WeightUnit == eProductWeightUnit.ton)
                    {   //long ton to kilo
                        // ton and tonne are different members: ton uses the long-ton factor of
                        // 1016.0469088 kg per unit, while tonne uses the metric factor of 1000.
                        return WeightValue * (decimal)1016.0469088;
                    }
                    else if (WeightUnit == eProductWeightUnit.tonne)
                    {   //metric ton to kilo
                        return WeightValue * 1000;
                    }
                    // Reached for kg, whose values are already in kilograms, and for any member
                    // added later without its own branch.
                    return WeightValue;
                }
            }
        }
        /// <summary>
        /// Defines a product type
        /// </summary>
        public enum eProductType
        {
            /// <summary>
            /// Stored by name in the ProductType column, and LoadDataSpecific falls back to
            /// NonStock for unrecognised text. In this class only Stock products get an allocation
            /// deficit and are included by the bulk stock helpers.
            /// </summary>
            Stock, NonStock, Service, FGas
        }
        /// <summary>
        /// Pairs a location ID with its description and is the element type of
        /// AppliedProductInfo.Locations.
        /// </summary>
        public class SalesAppliedProductLocations
        {
            public int LocationID { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Result container that GetSalesAppliedProductInfo and GetPurchaseAppliedProductInfo fill
        /// from a temporary item after the product has been applied to it. The same fields carry
        /// sales or purchase meanings according to Type; for example, for purchases ProductCode
        /// holds the item's part reference.
        /// </summary>
        public class AppliedProductInfo
        {
            public enum eType
            {
                Sales, Purchase
            }
            public eType Type { get; set; }
            /// <summary>
            /// If TRUE the values below have been set by the calling function. 
            /// If FALSE no values has been applied, the values below are blank.
            /// </summary>
            public bool ValuesSet { get; set; }

            /// <summary>
            /// The products product code.
            /// </summary>
            public string ProductCode { get; set; }
            /// <summary>
            /// Description used (as set by the logic in the calling function).
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// The products Sale Price.
            /// </summary>
            public decimal PriceEach { get; set; }
            /// <summary>
            /// The products Base Price.
            /// </summary>
            public decimal MarkupDiscount { get; set; }
            /// <summary>
            /// The products Cost Price. In most cases this will be the products "Last Cost" figure, however in some cases, this will be linked to a Supplier value (in PO's for example).
            /// </summary>
            public decimal CostEach { get; set; }
            /// <summary>
            /// The products Cost Price (i.e. PricePerUnitOfPurcase). This is the x1 value; due to the UnitOfPurchase this may not represent the amount saved in a purchase Item.
            /// </summary>
            public decimal CostTotal { get; set; }
            /// <summary>
            /// SalePrice value
            /// </summary>
            public decimal SalesEach { get; set; }
            /// <summary>
            /// SaleTotal value.
            /// </summary>
            /// <remarks>This takes into account the UnitOfPurchase if used. SalesTotal? It can vary depeding on if called from a sales or purchasing context. </remarks>
            public decimal SalesTotal { get; set; }
            /// <summary>
            /// Holds the item's UnitOfSale for sales and the item's UnitOfPurchase for purchases.
            /// </summary>
            public int UnitOfSale { get; set; }
            public int TaxCodeID { get; set; }
            /// <summary>
            /// The constructor creates this list empty, so callers can add locations without a null
            /// check.
            /// </summary>
            public List<SalesAppliedProductLocations> Locations { get; set; }
            /// <summary>
            /// If TRUE the client should hide the Price/Discount/Total values. Pront deleivery notes should have this automaticly.
            /// </summary>
            public bool HidingPrices { get; set; }
            /// <summary>
            /// Constructor
            /// </summary>
            public AppliedProductInfo()
            {
                // Starts as true; both builder methods also set it explicitly after applying a
                // product.
                ValuesSet = true;
                Locations = new List<SalesAppliedProductLocations>();
            }
            public override string ToString()
            {
                // Builds a compact debug string. For example ValuesSet true, code ABC, PriceEach
                // 10, MarkupDiscount 5 and CostEach 7.5 give "True ABC 10 5% 7.5".
                return ValuesSet.ToString() + " " + ProductCode + " " + PriceEach.ToString() + " " + MarkupDiscount.ToString() + "% " + CostEach.ToString();
            }
            /// <summary>
            /// Keeps the temporary item the values were copied from, so a caller can use the fully
            /// applied item and not only the copied numbers.
            /// </summary>
            private IItem _MaterialRef;
            public IItem GetMaterialRef()
            {
                return _MaterialRef;
            }
            /// <summary>
            /// The builders call this last, after every value has been copied from the item.
            /// </summary>
            public void SetMatrialRef(IItem item)
            {
                _MaterialRef = item;
            }
        }
        #endregion
        #region Document commands
        /// <summary>
        /// Returns the non deleted Documents.
        /// </summary>
        public List<TDocument> DocumentsNoData
        {
            get
            {
                // Filters the cached no-data list on every read. It drops items removed in memory
                // and items flagged ArchivedOrDeleted, so unlike Documents it also hides archived
                // documents.
                return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted);
            }
        }
        /// <summary>
        /// Backing list for DocumentsNoDataIncludingDeleted. UpdateSpecific saves it only when it
        /// is non-null, so a list that was never read is never written.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted = null;
        /// <summary>
        /// Cache flag for the no-data document list. Clearing it makes the next read reload from
        /// the database, and any unsaved in-memory edits to the old list are dropped.
        /// </summary>
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED;
        /// <summary>
        /// The attached documents without data, including deleted ones.
        /// </summary>
        /// <seealso cref="DocumentsNoData"/>
        /// <seealso cref="Documents"/>
        /// <seealso cref="DocumentsIncludingDeleted"/>
        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (!Documents_No_Data_CACHED)
                {
                    // Loaded through TDocument.GetList with this product as owner and the last
                    // argument false; that argument is the only difference from the
                    // DocumentsIncludingDeleted load.
                    _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                    Documents_No_Data_CACHED = true;
                }
                return _DocumentsNoDataIncludingDeleted;
            }
            set
            {
                // The setter replaces the list but leaves the cache flag as it is. If the flag is
                // still false, the next read reloads from the database and overwrites the assigned
                // list.
                _DocumentsNoDataIncludingDeleted = value;
            }
        }
        #endregion

        /// <summary>
        /// The two overrides hand the base class the static metadata names that were read when the
        /// type was initialised.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #region Variable Declarations
        /// <summary>
        /// Database field ProductCategoryID
        /// </summary>
        /// <remarks>
        /// Holds the productcategoryID for _Category
        /// </remarks>
        private int _ProductCategoryID = 0;
        /// <summary>
        /// Database field CurrencyID
        /// </summary>
        private int _CurrencyID = 0;
        /// <summary>
        /// Database field Description
        /// </summary>
        private string _Description = "";
        /// <summary>
        /// Database field PhysicalQuantity
        /// </summary>
        private decimal _PhysicalQuantity = 0;
        /// <summary>
        /// Database field AvailableQuantity
        /// </summary>
        private decimal _AvailableQuantity = 0;
        /// <summary>
        /// Database field DispatchedQuantity
        /// </summary>
        /// <remarks>
        /// This should really be called WaitingDispatch (as Quantity-Dispatched = Waiting Dispatch), 
        /// but due to poor naming this is in fact an inversion (as soon as you try to calc both, you'll see the inversion).
        /// </remarks>
        private decimal _DispatchedQuantity = 0;
        /// <summary>
        /// Database field ProductCode
        /// </summary>
        private string _ProductCode = null;
        /// <summary>
        /// Database field TaxCodeID
        /// </summary>
        private int _TaxCodeID = 0;
        /// <summary>
        /// Database field BasePrice
        /// </summary>
        private decimal _BasePrice = 0;
        /// <summary>
        /// Database field Markup
        /// </summary>
        private decimal _Markup = 0;
        /// <summary>
        /// Database field FixedSellingPrice
        /// </summary>
        private bool _FixedSellingPrice = false;
        /// <summary>
        /// Database field SellPrice
        /// </summary>
        private decimal _SellPrice = 0;
        /// <summary>
        /// Database field CommissionRate
        /// </summary>
        private decimal _CommissionRate = 0;
        /// <summary>
        /// Inverse of FixedSellingPrice
        /// </summary>
        public bool CalculatedSellingPrice
        {
            // Goes through FixedSellingPrice, so setting this runs the same change check and
            // RecalculateSellPriceOrMarkup as setting FixedSellingPrice directly, only with the
            // value inverted.
            get { return !FixedSellingPrice; }
            set { FixedSellingPrice = !value; }
        }
        /// <summary>
        /// SelectProduct copies this rate onto items that implement IHasCommissionRate.
        /// </summary>
        [GarroraReportOptions( true, false, "Commission Rate")]
        /// <summary>
        /// Database field CommissionRate
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Garrora.Attributes.ObjectTree("Commission Rate")]
        public decimal CommissionRate
        {
            get { return _CommissionRate; }
            set
            {
                // This is the setter pattern shared by the persisted properties.
                // propertyChangeChecks decides whether the assignment goes ahead, and
                // afterPropertyChanged receives the accessor name, which for a property setter is
                // set_ followed by the property name (set_CommissionRate here).
                if (propertyChangeChecks(this, _CommissionRate, value))
                {
                    _CommissionRate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Database field UnitOfSale
        /// </summary>
        private int _UnitOfSale = 0;
        /// <summary>
        /// Database field WeightValue
        /// </summary>
        private decimal _WeightValue = 0;
        /// <summary>
        /// Database field WeightUnit
        /// </summary>
        private eProductWeightUnit _WeightUnit = eProductWeightUnit.kg;
        /// <summary>
        /// Database field ProductType
        /// </summary>
        private eProductType _ProductType = eProductType.NonStock;
        /// <summary>
        /// Database field PackageDescription
        /// </summary>
        private string _PackageDescription = "";

        /// <summary>
        /// Database field Barcode
        /// </summary>
        private string _Barcode = null;
        /// <summary>
        /// Database field QBListID
        /// </summary>
        private string _QBListID = null;
        /// <summary>
        /// Database field SalesNominalCode
        /// </summary>
        private string _SalesNominalCode = null;
        /// <summary>
        /// Database field PurchaseNominalCode
        /// </summary>
        private string _PurchaseNominalCode = null;
        /// <summary>
        /// Database field AccountsDepartment
        /// </summary>
        private int _AccountsDepartment = 0;
        /// <summary>
        /// Database field ManufacturersRef
        /// </summary>
        private string _ManufacturersRef = null;
        /// <summary>
        /// Database field LastCostCurrencyID
        /// </summary>
        private int _LastCostCurrencyID = 0;
        /// <summary>
        /// Database field LastCost
        /// </summary>
        private decimal _LastCost = 0;
        /// <summary>
        /// Database field LastCostCurrencyFormat
        /// </summary>
        private string _LastCostCurrencyFormat = "";
        /// <summary>
        /// Database field LastCostExchangeRate
        /// </summary>
        private decimal _LastCostExchangeRate = 0;
        /// <summary>
        /// Database field AutoUpdateLastCost
        /// </summary>
        private bool _AutoUpdateLastCost = false;
        /// <summary>
        /// Database field LastCostPOID
        /// </summary>
        private int _LastCostPOID = 0;
        /// <summary>
        /// Database field LastCostPODate
        /// </summary>
        private System.DateTime _LastCostPODate = DateTime.Now;
        /// <summary>
        /// Database field LastCostUnitOfPurchase
        /// </summary>
        public int _LastCostUnitOfPurchase = 0;
        /// <summary>
        /// Set when the user changed one of the Last Cost values, so they get saved
        /// </summary>
        private bool userEditedLastCost = false;
        /// <summary>
        /// Database field Sage200SalesCostCentre
        /// </summary>
        [DatabaseFieldName("Sage200SalesCostCentre")]
        [System.Runtime.Serialization.DataMember]
        public string Sage200SalesCostCentre
        {
            // SelectProduct copies this value together with the sales nominal code onto sales
            // items, but only when SalesNominalCode is non-empty. Add can fill it from accounts
            // settings.
            get { return _Sage200SalesCostCentre; }
            set
            {
                if (propertyChangeChecks(this, _Sage200SalesCostCentre, value))
                {
                    _Sage200SalesCostCentre = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The four cost-centre and department backing fields default to empty strings rather than
        /// null, and each is read and written under its own column name.
        /// </summary>
        private string _Sage200SalesCostCentre = "";
        /// <summary>
        /// Database field Sage200SalesDept
        /// </summary>
        [DatabaseFieldName("Sage200SalesDept")]
        [System.Runtime.Serialization.DataMember]
        public string Sage200SalesDept
        {
            get { return _Sage200SalesDept; }
            set
            {
                if (propertyChangeChecks(this, _Sage200SalesDept, value))
                {
                    _Sage200SalesDept = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _Sage200SalesDept = "";
        /// <summary>
        /// Database field Sage200PurchaseCostCentre
        /// </summary>
        [DatabaseFieldName("Sage200PurchaseCostCentre")]
        [System.Runtime.Serialization.DataMember]
        public string Sage200PurchaseCostCentre
        {
            // Copied together with PurchaseNominalCode onto purchase invoice and purchase order
            // items, and only when the product's purchase nominal code is non-empty.
            get { return _Sage200PurchaseCostCentre; }
            set
            {
                if (propertyChangeChecks(this, _Sage200PurchaseCostCentre, value))
                {
                    _Sage200PurchaseCostCentre = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _Sage200PurchaseCostCentre = "";
        /// <summary>
        /// Database field Sage200PurchaseDept
        /// </summary>
        [DatabaseFieldName("Sage200PurchaseDept")]
        [System.Runtime.Serialization.DataMember]
        public string Sage200PurchaseDept
        {
            get { return _Sage200PurchaseDept; }
            set
            {
                if (propertyChangeChecks(this, _Sage200PurchaseDept, value))
                {
                    _Sage200PurchaseDept = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _Sage200PurchaseDept = "";
        /// <summary>
        /// UpdateSpecific sets this to a new GUID string when the product code is empty and to null
        /// otherwise, so every product without a code is saved with a key of its own.
        /// </summary>
        private string _ProductCodeKey = null;
        #endregion

        /// <summary>
        /// Classifications 
        /// </summary>
        /// <remarks>
        /// This property contains the classifications applied to the current product. 
        /// </remarks>
        private TClassificationContainer _ClassificationContainer = null;
        /// <summary>
        /// Once this flag is set, the container built for the _ID at that moment is kept.
        /// UpdateSpecific saves classifications only when the container has been created.
        /// </summary>
        [GarroraCacheFlag]
        public bool ClassificationContainer_CACHED;
        /// <summary>
        /// Gets all classifications for this item
        /// </summary>
        public TClassificationContainer ClassificationContainer
        {
            get
            {
                // DebugGetter receives the cache state, the ID and a label before the lookup. The
                // container itself is built only on the first read.
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TProduct.ClassificationContainer");
                if (!ClassificationContainer_CACHED)
                {
                    // The container is bound to this product and to the Product classification
                    // table, using the _ID current at first access.
                    _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Product, _ID);
                    ClassificationContainer_CACHED = true;
                }
                return _ClassificationContainer;
            }
        }

        /// <summary>
        /// Returns the name of the classification table
        /// </summary>
        public eClassificationTableName ClassificationTable
        {
            get
            {
                return eClassificationTableName.Product;
            }
        }

        /// <summary>
        /// Returns the name of the extra classification tables
        /// </summary>
        public List<eClassificationTableName> ExtraClassificationTables
        {
            get
            {
                // Returns a new empty list on every call, because products have no extra
                // classification tables.
                return new List<eClassificationTableName>();
            }
        }

        #region properties relating to syncing
        /// <summary>
        /// IsSendToAll and SelectedForSync are held only in memory; neither is loaded by
        /// LoadDataSpecific nor written by UpdateSpecific.
        /// </summary>
        public bool IsSendToAll
        {
            get; set;
        }

        bool selectedForSync;
        public bool SelectedForSync
        {
            get
            {
                return selectedForSync;
            }
            set
            {
                selectedForSync = value;
            }
        }
        #endregion

        /// <summary>
        /// Used when importing, this stores a list of strings that represent the importing values for the prices in the Price List
        /// </summary>
        public List<StockRecord_PriceListItem> ImportPriceListPrices { get; set; }
        /// <summary>
        /// Trade and customer price lists use the same load-once pattern, keyed on this product's
        /// ID.
        /// </summary>
        [GarroraCacheFlag]
        public bool TradePrices_CACHED;
        private List<TProductPricesTrade> _TradePrices = null;
        /// <summary>
        /// Price lists (trade prices)
        /// </summary>
        public List<TProductPricesTrade> TradePrices
        {
            get
            {
                if (!TradePrices_CACHED)
                {
                    // Loaded by product ID on first read. UpdateSpecific does not save these price
                    // lists, so any edits to them have to be saved through their own objects.
                    _TradePrices = TProductPricesTrade.GetListByProductID(ID);
                    TradePrices_CACHED = true;
                }
                return _TradePrices;
            }
        }
        [GarroraCacheFlag]
        public bool CustomerPrices_CACHED;
        private List<TProductPricesCustomer> _CustomerPrices = null;
        /// <summary>
        /// Price lists (customer prices)
        /// </summary>
        public List<TProductPricesCustomer> CustomerPrices
        {
            get
            {
                if (!CustomerPrices_CACHED)
                {
                    _CustomerPrices = TProductPricesCustomer.GetListByProductID(ID);
                    CustomerPrices_CACHED = true;
                }
                return _CustomerPrices;
            }
        }

        /// <summary>
        /// Variable
        /// </summary>
        /// <remarks>
        /// Stores the stock value. When importing stock, the import columns shadow the values of these properties; when the process requests the class properties this stores the data.
        /// </remarks>
        public decimal ImportStockLevel { get; set; }
        /// <summary>
        /// Variable
        /// </summary>
        /// <remarks>
        /// Stores the reorder qty value. When importing stock, the import columns shadow the values of these properties; when the process requests the class properties this stores the data.
        /// </remarks>
        public decimal ImportReorderQty { get; set; }
        /// <summary>
        /// Variable
        /// </summary>
        /// <remarks>
        /// Stores the reorder level. When importing stock, the import columns shadow the values of these properties; when the process requests the class properties this stores the data.
        /// </remarks>
        public decimal ImportReorderLevel { get; set; }

        [GarroraCacheFlag]
        public bool AverageCost_CACHED;
        private decimal? _AverageCost = null;
        /// <summary>
        /// AverageCost is exposed to reports and lists through the attribute, and SelectProduct
        /// reads it when AverageCost cost mode is in use.
        /// </summary>
        [GarroraReportOptions( true, false, "Average Cost", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal? AverageCost
        {
            // Runs the query on every read and overwrites _AverageCost each time; no earlier
            // result is reused.
            get
            {
                // Both fragments come from Sql.Format with the {!dad} token, one for each joined
                // table, and are appended after the WHERE conditions below.
                var purchaseOrderTable = Sql.Format(" {!dad}", true, TPurchaseOrder.DatabaseTableName);
                var purchaseOrderItemTable = Sql.Format(" {!dad}", true, TPurchaseOrderItem.DatabaseTableName);

                // Average cost is the sum of each line total converted by its order's exchange
                // rate, divided by the total quantity. For example, lines with total 100 at rate 1
                // and total 220 at rate 2, each of quantity 10, give (100 + 110) / 20 = 10.5.
                string sql = @"SELECT SUM(PurchaseOrderItem.total/ PurchaseOrder.ExchangeRate) / SUM(quantity) AS AverageCost FROM (PurchaseOrderItem INNER JOIN PurchaseOrder ON PurchaseOrder.ID=PurchaseOrderItem.PurchaseOrderID)";

                // Lines with zero or negative quantity, total or exchange rate are left out, so
                // the per-line division never uses a zero rate and the quantity sum is positive
                // whenever any line matches.
                sql += " WHERE (ProductID)={0} AND (Quantity > 0) AND (PurchaseOrder.ExchangeRate > 0) AND (total > 0) ";

                // The product ID replaces {0} only after the table fragments have been appended to
                // the statement.
                sql = Sql.Format(sql + purchaseOrderTable + purchaseOrderItemTable, ID);

                //Need to convert to Native currency
                _AverageCost = Sql.ExecuteSQLGetFirstValueD(sql);
                // A null result, such as when no line matches, is returned as null. Otherwise the
                // value is multiplied by the product currency's exchange rate and rounded to 5
                // places, so 10.5 at a rate of 1.2 becomes 12.6.
                if (_AverageCost != null)
                {
                    _AverageCost = Garrora.Utilities.Rounding.Round(_AverageCost.Value * Currency.ExchangeRate, 5);
                }
                return _AverageCost;
            }
        }
        /// <summary>
        /// Sets whether this product should have its Last Cost automatically changed when it is received into stock via a Purchase Order
        /// </summary>
        [DataMember]
        public bool AutoUpdateLastCost
        {
            // Add sets this from Settings.Products.Defaults.AutoUpdateLastCost. UpdateSpecific
            // writes this column on every save, while the other last-cost columns are written only
            // after an edit.
            get { return _AutoUpdateLastCost; }
            set
            {
                if (propertyChangeChecks(this, _AutoUpdateLastCost, value))
                {
                    _AutoUpdateLastCost = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions( true, false, "Last Cost" )]
        /// <summary>
        /// Returns a formatted version of the Last Cost
        /// </summary>
        public string LastCostFormatted
        {
            // Uses the last-cost currency's DisplayFormat as a numeric format string. When that
            // currency cannot be loaded or its ID is zero, the plain decimal text is returned.
            get
            {
                if (LastCostCurrency == null)
                    return LastCost.ToString();
                else
                    return LastCost.ToString(LastCostCurrency.DisplayFormat);

            }
        }
        /// <summary>
        /// Get last cost, in native (ie. default currency), using the expanding ex rate (saves casting since all prices are in native anyway)
        /// </summary>
        [Garrora.Attributes.ObjectTree("Last Cost (Native)")]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Last Cost (Native)", nameof(LastCostNativeCurrency))]
        public decimal LastCostNativeCurrency
        {
            get
            {
                // Converts from the last-cost currency at the stored LastCostExchangeRate, which
                // reads as 1 when stored as 0, into the default currency at that currency's
                // current rate.
                return Utils.ConvertBetweenExchangeRates(LastCost, LastCostCurrencyID, LastCostExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }
        /// <summary>
        /// Returns the Last Cost (auto updated when a PO is received into stock)
        /// </summary>
        [DataMember]
        public decimal LastCost
        {
            get { return _LastCost; }
            set
            {
                // A manual edit sets userEditedLastCost, so UpdateSpecific writes all six
                // last-cost columns. It also sets _LastCostPOID to -1, which separates the cost
                // from the purchase order it came from.
                if (propertyChangeChecks(this, _LastCost, value))
                {
                    userEditedLastCost = true;
                    _LastCost = value;
                    _LastCostPOID = -1;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Returns the currency format of the Last Cost amount (£##/€#/$#)
        /// </summary>
        [DataMember]
        public string LastCostCurrencyFormat
        {
            get { return _LastCostCurrencyFormat; }
            set
            {
                // Follows the same rule as LastCost: the edit is flagged for saving and the
                // purchase order link is reset to -1.
                if (propertyChangeChecks(this, _LastCostCurrencyFormat, value))
                {
                    userEditedLastCost = true;
                    _LastCostCurrencyFormat = value;
                    _LastCostPOID = -1;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Returns the Unit of Purchase for the Last Cost
        /// </summary>
        [DataMember]
        public int LastCostUnitOfPurchase
        {
            get
            {
                // A stored value of zero or less is corrected to 1 in the field itself on read,
                // without a change notification. The stock value properties divide by this unit,
                // so they never see zero through it.
                if (_LastCostUnitOfPurchase <= 0)
                    _LastCostUnitOfPurchase = 1;
                return _LastCostUnitOfPurchase;
            }
            set
            {
                // Unlike UnitOfSale, the clamp to 1 comes after propertyChangeChecks, so the check
                // sees the raw value: assigning -3 is checked as -3 and stored as 1. This setter
                // does not flag a last-cost edit, but the column is written on every save anyway.
                if (propertyChangeChecks(this, _LastCostUnitOfPurchase, value))
                {
                    if (value <= 0)
                        value = 1;
                    _LastCostUnitOfPurchase = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns the exchange rate for the currency of the Last Cost
        /// </summary>
        [DataMember]
        public decimal LastCostExchangeRate
        {
            get
            {
                // A stored zero reads as 1, so callers that divide by this rate never divide by
                // zero. The raw field still holds 0 and is saved as 0.
                if (_LastCostExchangeRate == 0)
                    return 1;
                return _LastCostExchangeRate;
            }
            set
            {
                // Follows the same rule as LastCost: the edit is flagged for saving and
                // _LastCostPOID is reset to -1.
                if (propertyChangeChecks(this, _LastCostExchangeRate, value))
                {
                    userEditedLastCost = true;
                    _LastCostExchangeRate = value;
                    _LastCostPOID = -1;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions( true, false, "Last Cost Currency" )]
        /// <summary>
        /// Returns the Currency description of the Last Cost
        /// </summary>
        public string LastCostCurrencyDescription
        {
            get
            {
                // Returns an empty string when no last-cost currency can be loaded, and otherwise
                // that currency's ISOCODEA value.
                if (LastCostCurrency == null)
                    return "";
                return LastCostCurrency.ISOCODEA;
            }
        }
        private TCurrency _LastCostCurrency = null;

        [GarroraCacheFlag]
        public bool LastCostCurrency_CACHED;
        /// <summary>
        /// Returns the TCurrency object of the Last Cost
        /// </summary>
        public TCurrency LastCostCurrency
        {
            get
            {
                // Loaded once with eReadOptions.Archived, so archived currencies still resolve. An
                // ID of zero or less, or a missing record, caches null instead of retrying on
                // every read.
                if (!LastCostCurrency_CACHED)
                {
                    _LastCostCurrency = null;
                    if (LastCostCurrencyID > 0)
                    {
                        try
                        {
                            _LastCostCurrency = new TCurrency(LastCostCurrencyID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException)
                        { }
                    }
                    LastCostCurrency_CACHED = true;
                }
                return _LastCostCurrency;
            }
        }
        /// <summary>
        /// Returns the Currency ID of the Last Cost
        /// </summary>
        [DataMember]
        public int LastCostCurrencyID
        {
            get { return _LastCostCurrencyID; }
            set
            {
                if (propertyChangeChecks(this, _LastCostCurrencyID, value))
                {
                    // Besides flagging the edit, the setter drops the cached currency and clears
                    // its flag, so LastCostCurrency and LastCostFormatted reload for the new ID.
                    userEditedLastCost = true;
                    _LastCostCurrencyID = value;
                    _LastCostCurrency = null;
                    LastCostCurrency_CACHED = false;
                    _LastCostPOID = -1;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Returns the Purchase Order ID of the Last Cost
        /// </summary>
        [DataMember]
        public int LastCostPOID
        {
            get { return _LastCostPOID; }
            set
            {
                // Assigning the PO ID also flags the last cost as edited, so a cost recorded from
                // a purchase order is saved together with its order ID. Because the other
                // last-cost setters reset this ID to -1, it has to be assigned after them.
                if (propertyChangeChecks(this, _LastCostPOID, value))
                {
                    userEditedLastCost = true;
                    _LastCostPOID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Returns the Purchase Order date of the Last Cost
        /// </summary>
        [DataMember]
        public DateTime LastCostPODate
        {
            get { return _LastCostPODate; }
            set
            {
                // Also flags the edit, but leaves _LastCostPOID untouched.
                if (propertyChangeChecks(this, _LastCostPODate, value))
                {
                    userEditedLastCost = true;
                    _LastCostPODate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal? PhysicalStockValueCalculated
        {
            get
            {
                // Values the physical quantity summed over batch links in the current location
                // context. In BasePrice mode the value is BasePrice × quantity. In the other mode
                // LastCost is divided by its exchange rate, rounded to 4 places and spread over
                // the unit of purchase: LastCost 12 at rate 1.2 gives 10, and 10 units held with a
                // unit of purchase of 4 give 10 × 10 / 4 = 25.
                if (Settings.Products.StockValuationMode == Settings.Products.eStockValuationMode.BasePrice)
                {
                    return _BasePrice * PhysicalQuantityCalculated;
                }
                else
                {
                    if (LastCostExchangeRate == 0)
                    {
                        return null;
                    }
                    return Garrora.Utilities.Rounding.Round(LastCost / LastCostExchangeRate, 4) * PhysicalQuantityCalculated / Convert.ToDecimal(LastCostUnitOfPurchase);
                }
            }
        }
        [Garrora.Attributes.ObjectTree("Physical Stock Value (Native)")]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Physical Stock Value (Native)", nameof(PhysicalStockValueStored))]
        [GarroraReportOptions(true, true, "Physical Stock Value", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? PhysicalStockValueStored
        {
            get
            {
                // Uses the same two valuation modes as PhysicalStockValueCalculated but with the
                // stored PhysicalQuantity. The result is converted from the product's currency at
                // its exchange rate into the default currency, so reports can add values across
                // products.
                if (Settings.Products.StockValuationMode == Settings.Products.eStockValuationMode.BasePrice)
                {
                    return Utils.ConvertBetweenExchangeRates(_BasePrice * PhysicalQuantity, _CurrencyID, Currency.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
                else
                {
                    if (LastCostExchangeRate == 0)
                    {
                        return null;
                    }
                    // In last-cost mode the unit cost is first computed as LastCost /
                    // LastCostExchangeRate rounded to 4 places, then multiplied by quantity over
                    // the unit of purchase, and then converted from the product currency just as
                    // in the base-price branch.
                    return Utils.ConvertBetweenExchangeRates((Garrora.Utilities.Rounding.Round(LastCost / LastCostExchangeRate, 4) * PhysicalQuantity / Convert.ToDecimal(LastCostUnitOfPurchase)), _CurrencyID, Currency.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
            }
        }
        /// <summary>
        /// Returns the Sales Nominal Code of this Product
        /// </summary>
        [DatabaseFieldName("SalesNominalCode2")]
        [GarroraReportOptions(true, true, "Sales Nominal Code")]
        [ImportField("Sales Nominal Code")]
        [System.Runtime.Serialization.DataMember(Name = "SalesNominalCode2")]
        public string SalesNominalCode
        {
            // Stored in the SalesNominalCode2 column and serialised under that name. SelectProduct
            // copies it, together with the sales cost-centre and department values, only when it
            // is neither null nor empty.
            get { return _SalesNominalCode; }
            set
            {
                if (propertyChangeChecks(this, _SalesNominalCode, value))
                {
                    _SalesNominalCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [Garrora.Attributes.ObjectTree("Manufacturer's Ref")]
        [PCNProperty(typeof(string), "Manufacturer's Ref", nameof(ManufacturersRef))]
        [DatabaseFieldName("ManufacturersRef")]
        [GarroraReportOptions(true, true, "Manufacturer's Ref")]
        [ImportField("Manufacturers Ref")]
        [DataMember]
        /// <summary>
        /// Returns the Manufacturers Ref of this Product
        /// </summary>
        public string ManufacturersRef
        {
            // On purchase items this is the part reference when it is not an empty string;
            // otherwise ProductCode is used, and a supplier's non-empty PartRef overrides both.
            get { return _ManufacturersRef; }
            set
            {
                if (propertyChangeChecks(this, _ManufacturersRef, value))
                {
                    _ManufacturersRef = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Returns the Purchase Nominal Code of this Product
        /// </summary>
        [DatabaseFieldName("PurchaseNominalCode2")]
        [GarroraReportOptions(true, true, "Purchase Nominal Code")]
        [ImportField("Purchase Nominal Code")]
        [System.Runtime.Serialization.DataMember(Name = "PurchaseNominalCode2")]
        public string PurchaseNominalCode
        {
            // Stored in the PurchaseNominalCode2 column. The purchase helpers copy it with the
            // purchase cost-centre and department values only when it is non-empty.
            get { return _PurchaseNominalCode; }
            set
            {
                if (propertyChangeChecks(this, _PurchaseNominalCode, value))
                {
                    _PurchaseNominalCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region Document commands
        /// <summary>
        /// Returns all non-deleted documents
        /// </summary>
        public List<TDocument> Documents
        {
            get
            {
                // Drops only items removed in memory, so archived documents stay in this list,
                // unlike in DocumentsNoData.
                return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }
        private List<TDocument> _DocumentsIncludingDeleted = null;
        [GarroraCacheFlag]
        public bool Documents_CACHED;
        /// <summary>
        /// The attached document, loading includes loading documents associated with this instance of TDocument, and embedding the file with the database record.
        /// </summary>
        /// <seealso cref="Documents"/>
        /// <seealso cref="DocumentsNoData"/>
        /// <seealso cref="DocumentsNoDataIncludingDeleted"/>
        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                // DebugGetter receives the cache state before the lookup. The list includes
                // deleted entries so that UpdateSpecific can delete them from the database on
                // save.
                Utils.DebugGetter(Documents_CACHED, _ID, "TProduct.DocumentsIncludingDeleted");
                if (!Documents_CACHED)
                {
                    // Loaded with this product as owner; this is the list UpdateSpecific saves,
                    // giving each changed document this product as ForeignObject.
                    _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                    Documents_CACHED = true;
                }
                return _DocumentsIncludingDeleted;
            }
            set
            {
                // As with the no-data list, assigning does not set the cache flag, so while the
                // flag is false the next read replaces the assigned list with a fresh load.
                _DocumentsIncludingDeleted = value;
            }
        }
        /// <summary>
        /// Returns a path that points to the cloud storage folder where the products documents are stored.
        /// </summary>
        public string CloudStorageFolderPath
        {
            get
            {
                // For example ProductCode ABC and ID 12 give Product\Product ABC (12)\. The ID
                // keeps the folder distinct even when two products share a code or have none.
                return string.Format(@"Product\Product {0} ({1})\", ProductCode, ID);
            }
        }
        #endregion
        [GarroraCacheFlag]
        public bool ProductLocationLinksIncludingDeleted_CACHED;
        private List<TProductLocationLink> _ProductLocationLinksIncludingDeleted = null;
        public List<TProductLocationLink> ProductLocationLinksIncludingDeleted
        {
            get
            {
                if (!ProductLocationLinksIncludingDeleted_CACHED)
                {
                    // Loaded with this product as owner. This is the list UpdateSpecific saves and
                    // SomethingChangedDeep inspects; the preloaded variant below is a separate
                    // load.
                    _ProductLocationLinksIncludingDeleted = TProductLocationLink.GetListForProduct(ID, this);
                    ProductLocationLinksIncludingDeleted_CACHED = true;
                }
                return _ProductLocationLinksIncludingDeleted;
            }
        }
        public List<TProductLocationLink> ProductLocationLinks
        {
            get
            {
                // Hides links removed in memory. They stay in the backing list until the next save
                // deletes them from the database.
                return ProductLocationLinksIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        [GarroraCacheFlag]
        public bool ProductLocationLinksIncludingDeleted_PreloadedSAs_CACHED;
        private List<TProductLocationLink> _ProductLocationLinksIncludingDeleted_PreloadedSAs = null;
        /// <summary>
        /// Gets the list of product locations with stock attached
        /// </summary>
        public List<TProductLocationLink> ProductLocationLinksIncludingDeleted_PreloadedSAs
        {
            get
            {
                // A second, independent load of the same links. Edits made to these objects are
                // not saved by UpdateSpecific, which only walks
                // _ProductLocationLinksIncludingDeleted.
                if (!ProductLocationLinksIncludingDeleted_PreloadedSAs_CACHED)
                {
                    _ProductLocationLinksIncludingDeleted_PreloadedSAs = TProductLocationLink.GetListForProduct(ID, this);

                    foreach (TProductLocationLink pll in _ProductLocationLinksIncludingDeleted_PreloadedSAs)
                    {
                        // Each link's ProductLocation receives the batch links at that location
                        // taken from BatchLocationLinks_PreloadedSAs, which already carry their
                        // stock allocations from one preload query.
                        pll.ProductLocation.PatchInStockStuff(
                            BatchLocationLinks_PreloadedSAs.FindAll(o => o.ProductLocationID == pll.ProductLocationID)
                        );
                    }

                    ProductLocationLinksIncludingDeleted_PreloadedSAs_CACHED = true;
                }
                return _ProductLocationLinksIncludingDeleted_PreloadedSAs;
            }
        }
        /// <summary>
        /// DO NOT USE TProductLocation on PRODUCTS!
        /// </summary>
        [ImportField("Location")]
        public TProductLocation ProductLocation_DO_NOT_USE
        {
            // This property is only an import target for the Location column: LoadDataSpecific and
            // UpdateSpecific do not touch it.
            get;
            set;
        }

        [GarroraCacheFlag]
        public bool Jobs_CACHED;
        private List<TJob> _Jobs = null;
        public List<TJob> Jobs
        {
            get
            {
                // Jobs, sales orders, invoices, purchase orders and purchase invoices that include
                // this product are each loaded once by product ID and then reused. UpdateSpecific
                // saves none of them.
                if (!Jobs_CACHED)
                {
                    _Jobs = TJob.GetListByProduct(ID);
                    Jobs_CACHED = true;
                }
                return _Jobs;
            }
        }
        [GarroraCacheFlag]
        public bool SalesOrders_CACHED;
        private List<TSalesOrder> _SalesOrders = null;
        public List<TSalesOrder> SalesOrders
        {
            get
            {
                if (!SalesOrders_CACHED)
                {
                    _SalesOrders = TSalesOrder.GetListByProduct(ID);
                    SalesOrders_CACHED = true;
                }
                return _SalesOrders;
            }
        }

        [GarroraReportOptions( true, false, "Number of customers" )]
        public int CustomerCount
        {
            get
            {
                // Counts distinct invoice companies, so the first read loads every invoice for the
                // product.
                return Customers.Count;
            }
        }

        public List<TCompany> Customers
        {
            get
            {
                // Rebuilt from the cached invoices on every read. An invoice without a company is
                // skipped, and a company already in the list (matched by ID) is not added again.
                List<TCompany> companyList = new List<TCompany>();
                foreach (TInvoice inv in Invoices)
                {
                    if (inv.Company != null)
                    {
                        if (companyList.Find(o => o.ID == inv.CompanyID) == null)
                            companyList.Add(inv.Company);
                    }
                }
                return companyList;
            }
        }

        [GarroraCacheFlag]
        public bool Invoices_CACHED;
        private List<TInvoice> _Invoices = null;
        public List<TInvoice> Invoices
        {
            get
            {
                if (!Invoices_CACHED)
                {
                    _Invoices = TInvoice.GetListByProduct(ID);
                    Invoices_CACHED = true;
                }
                return _Invoices;
            }
        }

        [GarroraCacheFlag]
        public bool PurchaseOrders_CACHED;
        private List<TPurchaseOrder> _PurchaseOrders = null;
        /// <summary>
        /// List of the Purchase Orders this Product is on
        /// </summary>
        public List<TPurchaseOrder> PurchaseOrders
        {
            get
            {
                if (!PurchaseOrders_CACHED)
                {
                    _PurchaseOrders = TPurchaseOrder.GetListByProduct(ID);
                    PurchaseOrders_CACHED = true;
                }
                return _PurchaseOrders;
            }
        }

        [GarroraCacheFlag]
        public bool PurchaseInvoices_CACHED;
        private List<TPurchaseInvoice> _PurchaseInvoices = null;
        public List<TPurchaseInvoice> PurchaseInvoices
        {
            get
            {
                if (!PurchaseInvoices_CACHED)
                {
                    _PurchaseInvoices = TPurchaseInvoice.GetListByProduct(ID);
                    PurchaseInvoices_CACHED = true;
                }
                return _PurchaseInvoices;
            }
        }

        [GarroraReportOptions( true, false, "Waiting Incoming Delivery" )]
        public decimal WaitingIncomingDelivery
        {
            get
            {
                // Sums QtyNotReceived over every purchase order item for the product; for example
                // items with 5 and 3 still to come give 8.
                decimal tempValue = new decimal(0);
                foreach (TPurchaseOrderItem poitem in POItems)
                {
                    tempValue += poitem.QtyNotReceived;
                }

                return tempValue;
            }
        }

        /// <summary>
        /// Purchase order items are loaded by product ID on first read and then reused by
        /// WaitingIncomingDelivery.
        /// </summary>
        public bool POItems_CACHED;
        private List<TPurchaseOrderItem> _POItems = null;
        public List<TPurchaseOrderItem> POItems
        {
            get
            {
                if(!POItems_CACHED)
                {
                    _POItems = TPurchaseOrderItem.GetListForProduct(ID);
                    POItems_CACHED = true;
                }
                return _POItems;
            }
        }

        #region Allocation

        public bool AllocationDefecit_CACHED = false;
        private decimal _AllocationDefecit = 0;
        [GarroraReportOptions(true, false, "Allocation Deficit")]
        public decimal AllocationDefecit
        {
          get
            {
                // Only Stock products are computed. Other types return 0 straight away without
                // setting the cached flag, so each read repeats the type check.
                if (!AllocationDefecit_CACHED)
                {
                    if (ProductType == eProductType.Stock)// Non Stock and Services can not be allocated against.
                    {
                        decimal allocatedQty = 0;
                        decimal dispatchedQty = 0;

                        // Invoice, job and sales order items are gathered into one list through
                        // their shared allocation interface before their quantities are summed.
                        List<X.Interfaces.IXItemHasStockAllocations> items = new List<X.Interfaces.IXItemHasStockAllocations>();

                        var invoicesItems = new X.XInvoiceItem();
                        TSearchCriteriaGroup isg = new TSearchCriteriaGroup();
                        // Each search keeps only items whose product allocation controls stock and
                        // belongs to this product. The field strings are search criteria specs and
                        // are passed to GetList exactly as written.
                        isg.Items.Add(new TSearchCriteriaItem("Controls Stock|(bool)|_PRODUCTALLOCATION_ProductAllocation|ControlsStock", eSearchOperator.EQUALS, true));
                        isg.Items.Add(new TSearchCriteriaItem("Product|(int)|_PRODUCTALLOCATION_ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON", eSearchOperator.EQUALS, ID));

                        // Only the two allocation quantity columns are requested for each item,
                        // which is all the summing loop reads.
                        List<X.XInvoiceItem> tempInvoiceItems = invoicesItems.GetList<X.XInvoiceItem>(new List<string>() { "ProductAllocationQuantity", "StockAllocationQuantity" }, isg);

                        items.AddRange(tempInvoiceItems);

                        X.XJobItem jobItems = new X.XJobItem();
                        isg = new TSearchCriteriaGroup();
                        isg.Items.Add(new TSearchCriteriaItem("Controls Stock|(bool)|_PRODUCTALLOCATION_ProductAllocation|ControlsStock|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, true));
                        isg.Items.Add(new TSearchCriteriaItem("Product|(int)|_PRODUCTALLOCATION_ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON", eSearchOperator.EQUALS, ID));

                        List<X.XJobItem> tempJobItems = jobItems.GetList<X.XJobItem>(new List<string>() { "ProductAllocationQuantity", "StockAllocationQuantity" }, isg);

                        items.AddRange(tempJobItems);

                        X.XSalesOrderItem salesOrderItems = new X.XSalesOrderItem();
                        isg = new TSearchCriteriaGroup();
                        isg.Items.Add(new TSearchCriteriaItem("ControlsStock|(bool)|_PRODUCTALLOCATION_ProductAllocation|ControlsStock", eSearchOperator.EQUALS, true));
                        isg.Items.Add(new TSearchCriteriaItem("Product|(int)|_PRODUCTALLOCATION_ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON", eSearchOperator.EQUALS, ID));

                        List<X.XSalesOrderItem> tempSalesOrderItems = salesOrderItems.GetList<X.XSalesOrderItem>(new List<string>() { "ProductAllocationQuantity", "StockAllocationQuantity" }, isg);

                        items.AddRange(tempSalesOrderItems);

                        // Now just add them all up.
                        foreach (X.Interfaces.IXItemHasStockAllocations o in items)
                        {
                            // A null allocated or dispatched quantity counts as zero.
                            if (o.ProductAllocationQuantity != null)
                            {
                                allocatedQty += (decimal)o.ProductAllocationQuantity;
                            }

                            decimal tempValue = 0;

                            if (o.StockAllocationQuantity != null)
                            {
                                tempValue += (decimal)o.StockAllocationQuantity;
                            }

                            dispatchedQty += tempValue;
                        }

                        // The deficit is allocated minus dispatched, floored at zero. For example
                        // 10 allocated and 4 dispatched give 6, while 12 dispatched against 10
                        // allocated give 0.
                        if (dispatchedQty > allocatedQty)
                        {
                            _AllocationDefecit = 0;
                        }
                        else
                        {
                            _AllocationDefecit = allocatedQty - dispatchedQty;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                    AllocationDefecit_CACHED = true;
                }
                return _AllocationDefecit;
            }
        }

        [GarroraCacheFlag]
        public bool ProductAllocations_CACHED = false;
        private List<TProductAllocation> _ProductAllocations = null;
        /// <summary>
        /// Gets the product allocations for Sales Invoices, Jobsheets and Sales Orders
        /// </summary>
        public List<TProductAllocation> ProductAllocations
        {
            get
            {
                if (!ProductAllocations_CACHED)
                {
                    // Concatenates the allocations for jobsheets, invoices and sales orders, in
                    // that order. The combined list is built once and reused until
                    // ProductAllocations_CACHED is cleared.
                    var jobProductAllocations = TProductAllocation.GetListForTable(TProductAllocation.eForeignTable.Jobsheet, ID);
                    var invoiceProductAllocations = TProductAllocation.GetListForTable(TProductAllocation.eForeignTable.Invoice, ID);
                    var salesOrderProductAllocations = TProductAllocation.GetListForTable(TProductAllocation.eForeignTable.SalesOrder, ID);

                    _ProductAllocations = new List<TProductAllocation>();
                    _ProductAllocations.AddRange(jobProductAllocations);
                    _ProductAllocations.AddRange(invoiceProductAllocations);
                    _ProductAllocations.AddRange(salesOrderProductAllocations);
                    ProductAllocations_CACHED = true;
                }

                return _ProductAllocations;
            }
        }
        #endregion

        [GarroraReportOptions(true, false, "Currency")]
        /// <summary>
        /// Returns the description of the Currency
        /// </summary>
        public string CurrencyDescription
        {
            get
            {
                // Returns an empty string when there is no currency, and otherwise its ISOCODEA
                // value.
                if (Currency == null)
                    return "";
                return Currency.ISOCODEA;
            }
        }

        /// <summary>
        /// Returns the CurrencyID of the Currency used on this Product
        /// </summary>
        public int CurrencyID
        {
            // Read-only: the currency is changed through the Currency setter, which updates this
            // ID along with it.
            get { return _CurrencyID; }
        }

        [GarroraCacheFlag]
        public bool Currency_CACHED;
        private TCurrency _Currency = null;
        /// <summary>
        /// Returns the TCurrency object of the Currency used on this Product
        /// </summary>
        /// <remarks>
        /// Defaults to Default Currency if the _CurrencyID is missing
        /// </remarks>
        public TCurrency Currency
        {
            get
            {
                if (!Currency_CACHED)
                {
                    // Per the remarks, a missing _CurrencyID falls back to the default currency.
                    // The static list loader presets this cache, so products read in bulk do not
                    // look the currency up one by one.
                    _Currency = TCurrency.GetCurrencyOrDefault(_CurrencyID);
                    Currency_CACHED = true;
                }
                return _Currency;
            }
            set
            {
                // The change check compares currency IDs, so assigning a different object with the
                // same ID has no effect. The value must not be null, because its ID is read before
                // anything else.
                if (propertyChangeChecks(this, _CurrencyID, value.ID))
                {
                    _Currency = value;
                    _CurrencyID = value.ID;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool ContextCustomerPrice_Currency_CACHED;
        private TCurrency _ContextCustomerPrice_Currency = null;
        public TCurrency ContextCustomerPrice_Currency
        {
            get
            {
                // The customer price list's own currency is used only when that price is fixed;
                // otherwise Currency is returned. The cache is not tied to a particular override,
                // so replacing CustomerPriceOverride keeps the earlier currency until
                // ContextCustomerPrice_Currency_CACHED is cleared.
                if (CustomerPriceOverride.FixedSellingPrice)
                {
                    if (!ContextCustomerPrice_Currency_CACHED)
                    {
                        _ContextCustomerPrice_Currency = TCurrency.GetCurrencyOrDefault(CustomerPriceOverride.CurrencyID);
                        ContextCustomerPrice_Currency_CACHED = true;
                    }
                    return _ContextCustomerPrice_Currency;
                }
                return Currency;
            }
        }

        public bool ContextTradePrice_Currency_CACHED;
        private TCurrency _ContextTradePrice_Currency = null;
        public TCurrency ContextTradePrice_Currency
        {
            get
            {
                // Mirrors the customer version for the preloaded trade price: the price list
                // currency applies only to a fixed trade price, and it is cached on first use.
                if (PRELOAD_TradePrice_FixedSellingPrice)
                {
                    if (!ContextTradePrice_Currency_CACHED)
                    {
                        _ContextTradePrice_Currency = TCurrency.GetCurrencyOrDefault(PRELOAD_TradePrice_CurrencyID);
                        ContextTradePrice_Currency_CACHED = true;
                    }
                    return _ContextTradePrice_Currency;
                }
                return Currency;
            }
        }

        [GarroraCacheFlag]
        private bool contactSync_CACHED;
        private List<TContactSync> _contactSync = null;
        /// <summary>
        /// Includes deleted contact sync entries
        /// </summary>
        public List<TContactSync> ContactSyncsIncludingDeleted
        {
            get
            {
                if (!contactSync_CACHED)
                {
                    // Loaded once for this product ID. UpdateSpecific reads this property, so
                    // every save loads the entries if they have not been read yet.
                    _contactSync = TContactSync.GetListProducts(_ID, null);
                    contactSync_CACHED = true;
                }
                return _contactSync;
            }
        }

        /// <summary>
        /// Includes non deleted product suppliers
        /// </summary>
        public List<TProductSupplier> ProductSuppliers
        {
            get
            {
                // Hides suppliers removed in memory. The purchase helpers and SelectProduct search
                // this filtered list.
                return ProductSuppliersIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        [GarroraCacheFlag]
        public bool ProductSuppliersIncludingDeleted_CACHED;
        private List<TProductSupplier> _ProductSuppliersIncludingDeleted = null;
        /// <summary>
        /// Includes deleted product suppliers
        /// </summary>
        public List<TProductSupplier> ProductSuppliersIncludingDeleted
        {
            get
            {
                if (!ProductSuppliersIncludingDeleted_CACHED)
                {
                    // Every supplier gets this product as ParentObject as soon as it is loaded,
                    // before the list is cached.
                    _ProductSuppliersIncludingDeleted = TProductSupplier.GetList(ID);
                    foreach (TProductSupplier eps in _ProductSuppliersIncludingDeleted)
                    {
                        eps.ParentObject = this;
                    }
                    ProductSuppliersIncludingDeleted_CACHED = true;
                }
                return _ProductSuppliersIncludingDeleted;
            }
        }

        /// <summary>
        /// Customer specific price, set when the product is applied in the context of a customer
        /// </summary>
        public TProductPricesCustomer CustomerPriceOverride;
        /// <summary>
        /// Customer category price, set when the product is applied in the context of a customer
        /// </summary>
        public TProductPricesCustomerCategory CustomerCategoryPriceOverride;

        #region Preloaded trade price
        /// <summary>
        /// These fields are filled only by LoadPreloadTradePrice when a list comes from
        /// GetListForTradePriceList. Otherwise they keep their defaults and HasContextTradePrice is
        /// false.
        /// </summary>
        public int PRELOAD_TradePrice_DescriptionID;
        public bool PRELOAD_TradePrice_FixedSellingPrice;
        public bool PRELOAD_TradePrice_UseBasePrice;
        public decimal PRELOAD_TradePrice_SellPrice;
        public decimal PRELOAD_TradePrice_Markup;
        public int PRELOAD_TradePrice_CurrencyID;
        #endregion

        [Garrora.Attributes.ObjectTree("Accounts Department")]
        [GarroraReportOptions(true, true, "Accounts Department")]
        [System.Runtime.Serialization.DataMember]
        public int AccountsDepartment
        {
            get
            {
                return _AccountsDepartment;
            }
            set
            {
                // The value is clamped to 0–999 after the change check: -5 is stored as 0 and 1500
                // as 999. SelectProduct, SelectPOProduct and SelectPIProduct copy it onto items.
                if (propertyChangeChecks(this, _AccountsDepartment, value))
                {
                    if (value < 0)
                        value = 0;
                    else if (value > 999)
                        value = 999;
                    _AccountsDepartment = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(int), "Category", nameof(ProductCategoryID), DropDownSpec = "PRODUCT_CATEGORY_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        [System.Runtime.Serialization.DataMember]
        public int ProductCategoryID
        {
            get
            {
                return _ProductCategoryID;
            }
            set
            {
                if (propertyChangeChecks(this, _ProductCategoryID, value))
                {
                    // Clears the cached category object and its flag, so ProductCategory reloads
                    // for the new ID on next read.
                    ProductCategory_CACHED = false;
                    _ProductCategory = null;
                    _ProductCategoryID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [Garrora.Attributes.ObjectTree("Base Price (Native)")]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Base Price (Native)", nameof(BasePriceNativeCurrency))]
        /// <summary>
        /// Returns the Base Price converted into the default currency
        /// </summary>
        public decimal BasePriceNativeCurrency
        {
            get
            {
                // Converts BasePrice from the product currency, at that currency's current rate,
                // into the default currency.
                return Utils.ConvertBetweenExchangeRates(BasePrice, CurrencyID, Currency.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }
        [GarroraReportOptions( true, true, "Base Price", GarroraReportOptions.eDisplayFormat.Money )]
        /// <summary>
        /// Returns the Base Price that are formatted, using the correct currency format (£##) from the Currency of this Product
        /// </summary>
        public string BasePriceFormatted
        {
            get
            {
                // Appends ## to the currency DisplayFormat to build the numeric format string.
                return BasePrice.ToString(Currency.DisplayFormat + "##");
            }
        }
        /// <summary>
        /// Database field BasePrice
        /// </summary>
        [ImportField("Base Price")]
        [DataMember]
        public decimal BasePrice
        {
            get
            {
                return _BasePrice;
            }
            set
            {
                // Stores the value and then recalculates. With a calculated price SellPrice
                // follows the new base; with a fixed price Markup is derived again. For example, a
                // fixed SellPrice of 60 and a new base of 50 give a Markup of 20.
                if (propertyChangeChecks(this, _BasePrice, value))
                {
                    _BasePrice = value;
                    RecalculateSellPriceOrMarkup();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [Garrora.Attributes.ObjectTree(nameof(Markup), "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        [PCNProperty(typeof(decimal), nameof(Markup), nameof(Markup), DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        [GarroraReportOptions(true, true, "Markup")]
        [DataMember]
        /// <summary>
        /// Database field Markup
        /// </summary>
        public decimal Markup
        {
            get
            {
                return _Markup;
            }
            set
            {
                // With a calculated price SellPrice follows, so base 50 and markup 10 give 55.
                // With a fixed price the recalculation derives Markup again from sell and base, so
                // the assigned value is replaced unless BasePrice is zero.
                if (propertyChangeChecks(this, _Markup, value))
                {
                    _Markup = value;
                    RecalculateSellPriceOrMarkup();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [Garrora.Attributes.ObjectTree("Fixed Selling Price")]
        [PCNProperty(typeof(decimal), "Fixed Selling Price", nameof(FixedSellingPrice), DisplayFormat = GarroraReportOptions.eDisplayFormat.None)]
        [GarroraReportOptions(true, false, "Fixed Selling Price")]
        [DataMember]
        /// <summary>
        /// Database field FixedSellingPrice
        /// </summary>
        public bool FixedSellingPrice
        {
            get
            {
                return _FixedSellingPrice;
            }
            set
            {
                // Switching to fixed keeps the current SellPrice and derives Markup from it.
                // Switching to calculated rebuilds SellPrice from BasePrice and Markup, discarding
                // the previous sell price.
                if (propertyChangeChecks(this, _FixedSellingPrice, value))
                {
                    _FixedSellingPrice = value;
                    RecalculateSellPriceOrMarkup();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns TRUE if a trade price list price has been preloaded for this product
        /// </summary>
        public bool HasContextTradePrice
        {
            // True only after LoadPreloadTradePrice has read a positive price list ID. It selects
            // the trade-price branch in every context-sensitive price and currency property and in
            // SelectProduct.
            get { return PRELOAD_TradePrice_DescriptionID > 0; }
        }

        /// <summary>
        /// Returns the Sell Price from both the price list and product markup (in the Price List, this is context specific).
        /// </summary>
        public decimal ContextSensitiveSellPrice
        {
            get 
            {
                // The priority is the preloaded trade price, then the customer price override,
                // then the customer category override, then the product's own SellPrice. The first
                // that applies wins, even when later ones are also set.
                if (HasContextTradePrice)
                    return ContextTradePrice_SellPrice;
                else if (CustomerPriceOverride != null)
                    return ContextCustomerPrice_SellPrice;
                else if (CustomerCategoryPriceOverride != null)
                    return ContextCustomerCategoryPrice_SellPrice;
                else
                    return SellPrice;
            }
        }


        /// <summary>
        /// Returns the Currency from either the price list or product, for validation into document currency).
        /// </summary>
        public TCurrency ContextSensitiveSellPrice_Currency
        {
            get
            {
                // Follows the same priority as ContextSensitiveSellPrice, so the currency returned
                // belongs to the price that property returns.
                if (HasContextTradePrice)
                    return ContextTradePrice_Currency;
                else if (CustomerPriceOverride != null)
                    return ContextCustomerPrice_Currency;
                else if (CustomerCategoryPriceOverride != null)
                    // Note:  Intentionally not using customer category Currency here, due to the revised multiple currency per customer category support in 8.0;  so
                    //        in customer category price list prices mode we always use base currency (a slightly arbitrary choice but better than the previous
                    //        behaviour which was to use TCustomerPriceOverride.Currency; this code path is unlikely to be as relevent in 8.0 anyway, since customer
                    //        category price lists only really offer the choice of price mode now, all other details of the price rule are contained in the rule set.
                    return Currency;
                else
                    return Currency;
            }
        }

        /// <summary>
        /// Returns the actual Sell Price converted into the default currency
        /// </summary>
        [ObjectTree("Sell Price (Native)", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Sell Price (Native)", nameof(SellPriceNativeCurrency))]
        public decimal SellPriceNativeCurrency
        {
            get
            {
                // Uses ActualSellPrice, which may come from a price list, but always converts it
                // from the product's own currency at that currency's current rate.
                return Utils.ConvertBetweenExchangeRates(ActualSellPrice, CurrencyID, Currency.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }
        /// <summary>
        /// Returns the Sell Price that are formatted, using the correct currency format (£##) from the Currency of this Product
        /// </summary>

        [GarroraReportOptions( true, true, "Sell Price" )]
        public string SellPriceFormatted
        {
            get
            {
                // Formats ActualSellPrice with the product currency's DisplayFormat followed by
                // ##.
                return ActualSellPrice.ToString(Currency.DisplayFormat + "##");
            }
        }

        /// <summary>
        /// Returns the actual Sell Price either from the Price List (if set), or from the Products ("normal") Sell Price
        /// </summary>
        public decimal ActualSellPrice
        {
            get
            {
                // Same priority chain as ContextSensitiveSellPrice: trade, customer, customer
                // category, and then the product's own SellPrice.
                if (HasContextTradePrice)
                    return ContextTradePrice_SellPrice;
                else if (CustomerPriceOverride!=null)
                    return ContextCustomerPrice_SellPrice;
                else if (CustomerCategoryPriceOverride!=null)
                    return ContextCustomerCategoryPrice_SellPrice;
                else
                    return SellPrice;
            }
        }

        public string CustomerCategoryPriceOverridePrice_SellPriceFormatted
        {
            get
            {
                // Always formatted with the product currency, because the category price is
                // calculated from this product's base or sell price.
                return ContextCustomerCategoryPrice_SellPrice.ToString(Currency.DisplayFormat + "##");
            }
        }

        public string CustomerPriceOverridePrice_SellPriceFormatted
        {
            get
            {
                // Uses ContextCustomerPrice_Currency, so a fixed customer price is shown in the
                // price list's currency and a calculated one in the product's.
                return ContextCustomerPrice_SellPrice.ToString(ContextCustomerPrice_Currency.DisplayFormat + "##");
            }
        }
        public string ContextTradePrice_SellPriceFormatted
        {
            get
            {
                return ContextTradePrice_SellPrice.ToString(ContextTradePrice_Currency.DisplayFormat + "##");
            }
        }
        public decimal ContextTradePrice_SellPrice
        {
            get
            {
                // A fixed trade price is returned as stored. Otherwise the trade markup is applied
                // to BasePrice or SellPrice, depending on PRELOAD_TradePrice_UseBasePrice, and
                // rounded to RoundingCalculatedSellPriceDecimalPlaces; base 40 with markup 25
                // gives 50. Without a preloaded trade price the result is 0, so callers check
                // HasContextTradePrice first.
                if (HasContextTradePrice)
                {
                    if (PRELOAD_TradePrice_FixedSellingPrice)
                        return PRELOAD_TradePrice_SellPrice;
                    else
                    {
                        if (PRELOAD_TradePrice_UseBasePrice)
                        {
                            decimal calculatedSellPrice = Garrora.Utilities.Rounding.Round(BasePrice + (BasePrice * PRELOAD_TradePrice_Markup) / 100, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                            // When the price list's currency ID differs from the product's, the
                            // calculated price is converted from ContextTradePrice_Currency into
                            // Currency.
                            if (_CurrencyID == PRELOAD_TradePrice_CurrencyID)
                            {
                                return calculatedSellPrice;
                            }
                            else
                            {
                                return Utils.ConvertBetweenCurrencies(calculatedSellPrice, ContextTradePrice_Currency, Currency);
                            }
                        }
                        else
                        {
                            decimal calculatedSellPrice = Garrora.Utilities.Rounding.Round(SellPrice + (SellPrice * PRELOAD_TradePrice_Markup) / 100, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                            if (_CurrencyID == PRELOAD_TradePrice_CurrencyID)
                            {
                                return calculatedSellPrice;
                            }
                            else
                            {
                                return Utils.ConvertBetweenCurrencies(calculatedSellPrice, ContextTradePrice_Currency, Currency);
                            }
                        }
                    }
                }
                else
                    return 0;
            }
        }

        public decimal ContextCustomerCategoryPrice_SellPrice
        {
            get
            {
                // Returns 0 when no category override is set. ActualSellPrice and
                // ContextSensitiveSellPrice only reach this property after checking the override.
                if (CustomerCategoryPriceOverride != null)
                {
                    // The CalcFromBase price type applies the markup to the base price; any other type
                    // applies it to the sell price. For example, base 50 with markup 10 gives 55.
                    if (CustomerCategoryPriceOverride.PriceType == TProductPricesCustomerCategory.ePriceType.CalcFromBase)
                        return Garrora.Utilities.Rounding.Round(BasePrice + (BasePrice * CustomerCategoryPriceOverride.Markup) / 100, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                    else
                        return Garrora.Utilities.Rounding.Round(SellPrice + (SellPrice * CustomerCategoryPriceOverride.Markup) / 100, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Get context sensitive sell price (i.e. may be taken from customer price list)
        /// </summary>
        public decimal ContextCustomerPrice_SellPrice
        {
            get
            {
                // Has the same shape as ContextTradePrice_SellPrice, using the customer override's
                // fixed flag, UseBasePrice, markup and currency ID; for example SellPrice 80 with
                // a customer markup of 5 gives 84. It returns 0 when no override is set.
                if (CustomerPriceOverride != null)
                {

                    if (CustomerPriceOverride.FixedSellingPrice)
                        return CustomerPriceOverride.SellPrice;
                    else
                    {
                        if (CustomerPriceOverride.UseBasePrice)
                        {
                            decimal calculatedSellPrice = Garrora.Utilities.Rounding.Round(BasePrice + (BasePrice * CustomerPriceOverride.Markup) / 100, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                            if (_CurrencyID == CustomerPriceOverride.CurrencyID)
                            {
                                return calculatedSellPrice;
                            }
                            else
                            {
                                return Utils.ConvertBetweenCurrencies(calculatedSellPrice, ContextCustomerPrice_Currency, Currency);
                            }
                        }
                        else
                        {
                            decimal calculatedSellPrice = Garrora.Utilities.Rounding.Round(SellPrice + (SellPrice * CustomerPriceOverride.Markup) / 100,Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                            if (_CurrencyID == CustomerPriceOverride.CurrencyID)
                            {
                                return calculatedSellPrice;
                            }
                            else
                            {
                                return Utils.ConvertBetweenCurrencies(calculatedSellPrice, ContextCustomerPrice_Currency, Currency);
                            }
                        }
                    }
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Database field SellPrice
        /// </summary>
        [ImportField("Sell Price")]
        [System.Runtime.Serialization.DataMember]
        public decimal SellPrice
        {
            get
            {
                return _SellPrice;
            }
            set
            {
                // When the price is calculated (FixedSellingPrice false), the recalculation
                // immediately replaces the assigned value with BasePrice plus Markup. A direct
                // assignment therefore only holds when FixedSellingPrice is true.
                if (propertyChangeChecks(this, _SellPrice, value))
                {
                    _SellPrice = value;
                    RecalculateSellPriceOrMarkup();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Database field Barcode
        /// </summary>
        [GarroraReportOptions(true, false, "Barcode")]
        [System.Runtime.Serialization.DataMember]
        [Garrora.Attributes.ObjectTree(nameof(Barcode))]
        [DatabaseFieldName("Barcode")]
        public string Barcode
        {
            get { return _Barcode; }
            set
            {
                // GetProductByBarcode looks products up by this value, but only queries for input
                // made entirely of digits.
                if (propertyChangeChecks(this, _Barcode, value))
                {
                    _Barcode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Database field Description
        /// </summary>
        [Garrora.Attributes.ObjectTree(nameof(Description))]
        [GarroraReportOptions(true, true, "Description")]
        [DatabaseFieldName("Description")]
        [ImportField("Description")]
        [System.Runtime.Serialization.DataMember(Name = "ProductDescription")]
        public string Description
        {
            // Reads never return null: a null field reads as "", which
            // DescriptionForProductFormTitle and the purchase helpers rely on when comparing with
            // "".
            get { return _Description ?? ""; }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Database field ProductCode
        /// </summary>
        [Garrora.Attributes.ObjectTree("Product Code")]
        [GarroraReportOptions(true, true, "Product Code")]
        [DatabaseFieldName("ProductCode")]
        [ImportField("Product Code")]
        [System.Runtime.Serialization.DataMember]
        public string ProductCode
        {
            // A null code reads as "". UpdateSpecific tests the raw field, not this property, when
            // deciding the ProductCodeKey.
            get { return _ProductCode ?? ""; }
            set
            {
                if (propertyChangeChecks(this, _ProductCode, value))
                {
                    _ProductCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Database field ProductCodeKey
        /// </summary>
        [DatabaseFieldName("ProductCodeKey")]
        [System.Runtime.Serialization.DataMember]
        public string ProductCodeKey
        {
            // UpdateSpecific overwrites this field on every save that writes the record, so a
            // value assigned here does not survive the save.
            get { return _ProductCodeKey; }
            set
            {
                if (propertyChangeChecks(this, _ProductCodeKey, value))
                {
                    _ProductCodeKey = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Database field QBListID
        /// </summary>
        [DatabaseFieldName("QBListID")]
        [System.Runtime.Serialization.DataMember]
        public string QBListID
        {
            // GetIDForQBListID matches products by this value when importing.
            get { return _QBListID; }
            set
            {
                if (propertyChangeChecks(this, _QBListID, value))
                {
                    _QBListID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// Returns the "Selling" title which includes the productcode and description of the product.
        /// </summary>
        public string DescriptionForProductFormTitle
        {
            get
            {
                // Starts from the word Product and appends the code and then the description when
                // each is non-empty. For example code ABC and description Widget give Product -
                // ABC - Widget, and a product with neither gives just Product.
                string descriptionForForm = "Product";
                if (ProductCode != "")
                {
                    if (descriptionForForm == "")
                        descriptionForForm = ProductCode;
                    else
                        descriptionForForm += " - " + ProductCode;
                }
                if (Description != "")
                {
                    if (descriptionForForm == "")
                        descriptionForForm = Description;
                    else
                        descriptionForForm += " - " + Description;
                }
                return descriptionForForm;
            }
        }

        /// <summary>
        /// Returns the ProductType of this Product as a string
        /// </summary>
        /// <remarks>
        /// This is the property to use for translating eProductType to character, and back again (when using the setter).
        /// Database field ProductType
        /// </remarks>
        [GarroraReportOptions(true, true, "Type")]
        [System.Runtime.Serialization.DataMember(Name = "ProductType")]
        public string ProductTypeAsString
        {
            get
            {
                // Maps three types to display text and falls back to the enum name for any other,
                // such as FGas. The setter accepts assignments and discards them, so deserialising
                // this member leaves ProductType as it was.
                if (ProductType == eProductType.Stock)
                    return "Stock";
                else if (ProductType == eProductType.NonStock)
                    return "Non-Stock";
                else if (ProductType == eProductType.Service)
                    return "Service";
                else
                    return ProductType.ToString();
            }
            set { }
        }

        /// <summary>
        /// Returns the ProductCode and the ProductTypeAsString as a string
        /// </summary>
        public string ProductCodeAndType
        {
            get
            {
                // For example code ABC on a NonStock product gives ABC (Non-Stock).
                return ProductCode + " (" + ProductTypeAsString + ")";
            }
        }
        /// <summary>
        /// Returns the ProductCode and the Description as a string
        /// </summary>
        public string ProductCodeAndDescription
        {
            // For example ABC - Widget; an empty code still leaves the separator, giving " -
            // Widget".
            get { return ProductCode + " - " + Description; }
        }


        /// <summary>
        /// Database field PackageDescription 
        /// Not in use by default - as long as Sage ProductDescription and Sage200Text are empty, the Sage 200 create estimate process will automatically use Products.PackageDescription.
        /// </summary>
        [GarroraReportOptions(true, false, "Package Description")]
        [DatabaseFieldName("PackageDescription")]
        [System.Runtime.Serialization.DataMember]
        [Garrora.Attributes.ObjectTree("Package Description")]
        public string PackageDescription
        {
            get
            {
                return _PackageDescription;
            }
            set
            {
                if (propertyChangeChecks(this, _PackageDescription, value))
                {
                    _PackageDescription = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [Garrora.Attributes.ObjectTree("Weight")]

        [GarroraReportOptions(true, false, "Weight")]
        /// <summary>
        /// Returns the product weight as a formatted string concatenated from WeightValue and eProductWeightUnit.
        /// </summary>
        public string WeightFormatted
        {
            // Joins the value and the unit name, for example 2.5 kg.
            get { return WeightValue.ToString() + " " + WeightUnit.ToString(); }
        }

        /// <summary>
        /// Database field WeightValue
        /// </summary>
        public decimal WeightValue
        {
            get
            {
                return _WeightValue;
            }
            set
            {
                if (propertyChangeChecks(this, _WeightValue, value))
                {
                    _WeightValue = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Database field WeightUnit
        /// </summary>
        public eProductWeightUnit WeightUnit
        {
            get
            {
                return _WeightUnit;
            }
            set
            {
                if (propertyChangeChecks(this, _WeightUnit, value))
                {
                    _WeightUnit = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Database field ProductType
        /// </summary>
        [ImportField("Type")]
        [PCNProperty(typeof(eProductType), "Type", nameof(ProductType), DropDownSpec = "PRODUCT_TYPE_DROPDOWN")]
        public eProductType ProductType
        {
            get
            {
                return _ProductType;
            }
            set
            {
                // Affects stock handling in this class: only Stock products get an allocation
                // deficit and are processed by the bulk stock helpers. SelectProduct also checks
                // it when deciding whether to restore an item's dispatched quantity.
                if (propertyChangeChecks(this, _ProductType, value))
                {
                    _ProductType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Database field TaxCodeID
        /// </summary>
        [ImportField("Tax Code")]
        [DataMember]
        public int TaxCodeID
        {
            get
            {
                return _TaxCodeID;
            }
            set
            {
                // Copied onto sales and purchase invoice items unless the parent's company has
                // OverrideProductVATCode set. Purchase order items take it without that check.
                if (propertyChangeChecks(this, _TaxCodeID, value))
                {
                    _TaxCodeID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraCacheFlag]
        public bool TaxCode_CACHED;
        private TTaxCode _TaxCode = null;
        public TTaxCode TaxCode
        {
            get
            {
                // Loaded once with archived records allowed. An ID of zero or less, or a missing
                // record, caches null; the cache is not reset by the TaxCodeID setter.
                if (!TaxCode_CACHED)
                {
                    _TaxCode = null;
                    if (TaxCodeID > 0)
                    {
                        try
                        {
                            _TaxCode = new TTaxCode(TaxCodeID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException)
                        { }
                    }
                    TaxCode_CACHED = true;
                }
                return _TaxCode;
            }
        }

        /// <summary>
        /// Database field UnitOfSale
        /// </summary>
        [Garrora.Attributes.ObjectTree("Unit of Sale")]
        [PCNProperty(typeof(int), "Unit of Sale", nameof(UnitOfSale))]
        [GarroraReportOptions(true, false, "Unit Of Sale")]
        [ImportField("Unit of Sale")]
        [DataMember]
        public int UnitOfSale
        {
            get
            {
                // Reads as at least 1. The setter clamps before the change check, so assigning 0
                // to a product that already reads as 1 is treated as no change.
                if (_UnitOfSale <= 0)
                {
                    return 1;
                }
                else
                {
                    return _UnitOfSale;
                }
            }
            set
            {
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
        /// <summary>
        /// Database field PhysicalQuantity
        /// </summary>
        [Garrora.Attributes.ObjectTree("Physical Qty")]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.None, "Physical Quantity", nameof(PhysicalQuantity))]
        [GarroraReportOptions( true, false, "Physical Qty" )]
        [DataMember]
        public decimal PhysicalQuantity
        {
            // The setter ignores assignments. The stored quantity changes only through
            // LoadDataSpecific and RefreshStockQuantities, and UpdateSpecific writes it back only
            // under the QuoteDash flavour.
            get
            {
                return _PhysicalQuantity;
            }
            set
            {
            }
        }

        [GarroraReportOptions( true, true, "Availble Qty" )]
        /// <summary>
        /// Database field AvailableQuantity
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Garrora.Attributes.ObjectTree("Availble Qty")]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.None, "Available Quantity", nameof(AvailableQuantity))]
        public decimal AvailableQuantity
        {
            // Like PhysicalQuantity, this is read-only in practice: the setter discards values and
            // the field is written only by loading or RefreshStockQuantities.
            get
            {
                return _AvailableQuantity;
            }
            set
            {
            }
        }
        #region Refresh Stock Quantites
        /// <summary>
        /// Sets the stored stock quantities of this product.
        /// </summary>
        public void RefreshStockQuantities(decimal availible, decimal physcal, decimal dispatched)
        {
            // Writes the three stored quantity fields directly, without change checks or
            // notifications, so this call does not mark the product as changed.
            _AvailableQuantity = availible;
            _PhysicalQuantity = physcal;
            _DispatchedQuantity = dispatched;
        }

        /// <summary>
        /// Zero means all locations. Any other value restricts AvailableQuantityCalculated,
        /// PhysicalQuantityCalculated and the calculated stock value to batch links at that
        /// location.
        /// </summary>
        public int ContextProductLocationID { get; set; }


        public decimal AvailableQuantityCalculated
        {
            get
            {
                decimal availableQuantity = 0;
                // With OptimisedProductDetailStock the batch links come from the list with
                // preloaded stock allocations, otherwise from the plain list; both include links
                // whose location is missing. For example, links at location 3 with 5 available and
                // location 7 with 2 give 7 for context 0 and 5 for context 3.
                if (Settings.Products.OptimisedProductDetailStock)
                {
                    foreach (TBatchLocationLink pll in BatchLocationLinksIncludingMissingLocations_PreloadedSAs)
                    {
                        if (ContextProductLocationID == 0 || ContextProductLocationID == pll.ProductLocationID)
                            availableQuantity += pll.AvailableQuantity;
                    }
                }
                else
                {
                    foreach (TBatchLocationLink pll in BatchLocationLinksIncludingMissingLocations)
                    {
                        if (ContextProductLocationID == 0 || ContextProductLocationID == pll.ProductLocationID)
                            availableQuantity += pll.AvailableQuantity;
                    }
                }
                return availableQuantity;
            }
        }
        public decimal PhysicalQuantityCalculated
        {
            get
            {
                decimal physicalQuantity = 0;
                // Sums physical quantities with the same source choice and location filter as
                // AvailableQuantityCalculated.
                if (Settings.Products.OptimisedProductDetailStock)
                {
                    foreach (TBatchLocationLink pll in BatchLocationLinksIncludingMissingLocations_PreloadedSAs)
                    {
                        if (ContextProductLocationID == 0 || ContextProductLocationID == pll.ProductLocationID)
                            physicalQuantity += pll.PhysicalQuantity;
                    }
                }
                else
                {
                    foreach (TBatchLocationLink pll in BatchLocationLinksIncludingMissingLocations)
                    {
                        if (ContextProductLocationID == 0 || ContextProductLocationID == pll.ProductLocationID)
                                physicalQuantity += pll.PhysicalQuantity;
                    }
                }
                return physicalQuantity;
            }
        }
        public decimal WaitingDispatchQuantityCalculated
        {
            get
            {
                // Physical minus available for the same location context; for example 12 physical
                // and 7 available leave 5 waiting dispatch. Each operand walks the batch links on
                // its own.
                return PhysicalQuantityCalculated - AvailableQuantityCalculated;
            }
        }
        public Dictionary<int, List<TStockAllocation>> GetPreloadSADictionary()
        {
            // Fetches all stock allocations of the product in one call and groups them by
            // BatchLocationLinkID, so each batch link can find its allocations by key lookup. A
            // link without allocations has no entry.
            var sas = TStockAllocation.GetListForProduct(ID);
            var dictionary = new Dictionary<int, List<TStockAllocation>>();

            foreach (var sa in sas)
            {
                if (dictionary.ContainsKey(sa.BatchLocationLinkID))
                {
                    dictionary[sa.BatchLocationLinkID].Add(sa);
                }
                else
                {
                    dictionary[sa.BatchLocationLinkID] = new List<TStockAllocation> { sa };
                }
            }
            return dictionary;
        }
        /// <summary>
        /// Database field DispatchedQuantity
        /// </summary>
        [Garrora.Attributes.ObjectTree("Dispacted Qty")]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.None, "Dispatched Quantity", nameof(DispatchedQuantity))]
        [DataMember]
        public decimal DispatchedQuantity
        {
            // The setter discards values; the stored dispatched quantity only changes through
            // loading or RefreshStockQuantities.
            get
            {
                return _DispatchedQuantity;
            }
            set
            {
            }
        }
        [GarroraReportOptions(true, false, "Waiting Dispatch")]
        [ObjectTree("Waiting Dispatch")]
        public decimal WaitingDispatchQuantity
        {
            get
            {
                // Uses the stored quantities, unlike WaitingDispatchQuantityCalculated, which sums
                // the batch links.
                return PhysicalQuantity - AvailableQuantity;
            }
        }
        #endregion

        private string _ProductCategoryDescription = null;
        [GarroraReportOptions(true, true, "Category")]
        [Garrora.Attributes.ObjectTree("Category")]
        /// <summary>
        /// Returns the Description property from _Category property
        /// </summary>
        public string ProductCategoryDescription
        {
            get
            {
                // Comes from the preloaded PRELOAD_CategoryDescription column when a list query
                // supplied it. Otherwise it is read from ProductCategory on first access and kept
                // once non-null, so a product without a category looks it up on every read.
                if (_ProductCategoryDescription == null && ProductCategory != null)
                {
                    _ProductCategoryDescription = ProductCategory.Description;
                }
                return _ProductCategoryDescription;
            }
        }
        /// <summary>
        /// TDocument, the default document for this object.
        /// </summary>
        public TDocument DefaultDocument
        {
            get
            {
                // Takes the first document flagged IsDefault. The cache flag is set only when one
                // is found, so a product without a default document rescans Documents on every
                // read.
                if (!DefaultDocument_CACHED)
                {
                    if (Documents != null)
                    {
                        List<TDocument> defaultDocs = Documents.FindAll(delegate (TDocument d)
                         { return d.IsDefault; });
                        if (defaultDocs.Count > 0)
                        {
                            _DefaultDocument = defaultDocs[0];
                            DefaultDocument_CACHED = true;
                        }
                    }
                }
                return _DefaultDocument;
            }
        }


        /// <summary>
        /// Variable
        /// </summary>
        public bool DefaultDocument_CACHED;
        private TDocument _DefaultDocument = null;

        /// <summary>
        /// Variable
        /// </summary>
        [GarroraCacheFlag]
        public bool ProductCategory_CACHED = false;
        /// <summary>
        /// Backing field for ProductCategory. The ProductCategoryID setter clears it so a changed
        /// ID is looked up again.
        /// </summary>
        private TProductCategory _ProductCategory = null;
        /// <summary>
        /// Returns the TProductCategory (category) of a Product
        /// </summary>
        [ImportField("Category")]
        public TProductCategory ProductCategory
        {
            get
            {
                // For an unsaved product (_ID of zero or less) only an assigned category is
                // returned and no lookup happens. A saved product loads its category once with
                // archived records allowed, and a missing record caches null.
                if (_ID > 0)
                {
                    Utils.DebugGetter(ProductCategory_CACHED, _ID, "TProduct.ProductCategory");

                    if (!ProductCategory_CACHED)
                    {
                        _ProductCategory = null;
                        try
                        {
                            if (_ProductCategoryID > 0)
                                _ProductCategory = new TProductCategory(_ProductCategoryID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException)
                        {
                            //Any Errors ignored (just means no category).
                        }
                        ProductCategory_CACHED = true;
                    }
                    return _ProductCategory;
                }
                else
                {
                    return _ProductCategory;
                }
            }
            set
            {
                // Sets both the object and the ID and marks the cache as filled, without change
                // checks or notifications. The value must not be null, because its ID is read.
                _ProductCategory = value;
                _ProductCategoryID = value.ID;
                ProductCategory_CACHED = true;
            }
        }
        [GarroraCacheFlag]
        public bool Locations_CACHED;
        private List<TProductLocation> _Locations = null;
        /// <summary>
        /// The List of Locations from the Products stock.
        /// </summary>
        [Garrora.Attributes.ObjectTree(nameof(Locations))]
        public List<TProductLocation> Locations
        {
            get
            {
                // Collects distinct locations from the product location links first, then adds any
                // further ones reachable only through batch links with a positive location ID.
                // Duplicates are detected by location ID.
                if (!Locations_CACHED)
                {
                    _Locations = new List<TProductLocation>();
                    //From stock link
                    foreach (TProductLocationLink pll in ProductLocationLinks)
                    {
                        if (pll.ProductLocation != null && _Locations.Find(o => o.ID == pll.ProductLocationID) == null)
                        {
                            _Locations.Add(pll.ProductLocation);
                        }
                    }
                    //Or from Batch Level
                    foreach (TBatchLocationLink PLL in BatchLocationLinks)
                    {
                        if (PLL.ProductLocationID > 0 && PLL.Location != null && _Locations.Find(o => o.ID == PLL.ProductLocationID) == null)
                        {
                            _Locations.Add(PLL.Location);
                        }
                    }
                    // Each location is stamped with this product's ID before the list is cached.
                    foreach (TProductLocation pl in _Locations)
                    {
                        pl.ProductID = ID;
                    }
                    Locations_CACHED = true;
                }
                return _Locations;
            }
        }
        [GarroraCacheFlag]
        public bool BatchLocationLinks_CACHED;
        private List<TBatchLocationLink> _BatchLocationLinks = null;
        /// <summary>
        /// The Batch locations on this product
        /// </summary>
        public List<TBatchLocationLink> BatchLocationLinks
        {
            get
            {
                if (!BatchLocationLinks_CACHED)
                {
                    // This is the batch list that UpdateSpecific saves and SomethingChangedDeep
                    // inspects. The other batch lists are separate loads, and edits made to them
                    // are not saved through this product.
                    _BatchLocationLinks = TBatchLocationLink.GetList(ID);
                    BatchLocationLinks_CACHED = true;
                }
                return _BatchLocationLinks;
            }
        }
        [GarroraCacheFlag]
        public bool BatchLocationLinks_PreloadedSAs_CACHED;
        private List<TBatchLocationLink> _BatchLocationLinks_PreloadedSAs = null;
        /// <summary>
        /// The Batch locations on this product
        /// </summary>
        public List<TBatchLocationLink> BatchLocationLinks_PreloadedSAs
        {
            get
            {
                if (!BatchLocationLinks_PreloadedSAs_CACHED)
                {
                    // Loads the links, fetches the product's allocations once through
                    // GetPreloadSADictionary, and gives each link its own group, or an empty list
                    // when it has none, so every link starts with its allocations in place.
                    _BatchLocationLinks_PreloadedSAs = TBatchLocationLink.GetList(ID);

                    // get list of SAs for product
                    // loop through, patching in to batchlink (via dictionary speed enhancement)
                    var dictionary = GetPreloadSADictionary();
                    foreach (var item in _BatchLocationLinks_PreloadedSAs)
                    {
                        if (dictionary.ContainsKey(item.ID)) item.PatchInStockStuff(dictionary[item.ID]);
                        else item.PatchInStockStuff(new List<TStockAllocation>());
                    }

                    BatchLocationLinks_PreloadedSAs_CACHED = true;
                }
                return _BatchLocationLinks_PreloadedSAs;
            }
        }
        [GarroraCacheFlag]
        public bool BatchLocationLinksIncludingMissingLocations_CACHED;
        private List<TBatchLocationLink> _BatchLocationLinksIncludingMissingLocations = null;
        /// <summary>
        /// The Batch locations on this product
        /// </summary>
        public List<TBatchLocationLink> BatchLocationLinksIncludingMissingLocations
        {
            get
            {
                if (!BatchLocationLinksIncludingMissingLocations_CACHED)
                {
                    // Loaded through GetListByProductID rather than GetList. It feeds the
                    // calculated quantities when OptimisedProductDetailStock is off and is the
                    // list RemoveAvailableStock_ALL_PRODUCTS walks.
                    _BatchLocationLinksIncludingMissingLocations = TBatchLocationLink.GetListByProductID(ID);
                    BatchLocationLinksIncludingMissingLocations_CACHED = true;
                }
                return _BatchLocationLinksIncludingMissingLocations;
            }
        }
        [GarroraCacheFlag]
        public bool BatchLocationLinksIncludingMissingLocations_PreloadedSAs_CACHED;
        private List<TBatchLocationLink> _BatchLocationLinksIncludingMissingLocations_PreloadedSAs = null;
        /// <summary>
        /// The Batch locations on this product
        /// </summary>
        public List<TBatchLocationLink> BatchLocationLinksIncludingMissingLocations_PreloadedSAs
        {
            get
            {
                if (!BatchLocationLinksIncludingMissingLocations_PreloadedSAs_CACHED)
                {
                    // Same preload pattern as BatchLocationLinks_PreloadedSAs, but built on the
                    // GetListByProductID load; it feeds the calculated quantities when
                    // OptimisedProductDetailStock is on.
                    _BatchLocationLinksIncludingMissingLocations_PreloadedSAs = TBatchLocationLink.GetListByProductID(ID);

                    // get list of SAs for product
                    // loop through, patching in to batchlink (via dictionary speed enhancement)
                    var dictionary = GetPreloadSADictionary();
                    foreach (var item in _BatchLocationLinksIncludingMissingLocations_PreloadedSAs)
                    {
                        if (dictionary.ContainsKey(item.ID)) item.PatchInStockStuff(dictionary[item.ID]);
                        else item.PatchInStockStuff(new List<TStockAllocation>());
                    }

                    BatchLocationLinksIncludingMissingLocations_PreloadedSAs_CACHED = true;
                }
                return _BatchLocationLinksIncludingMissingLocations_PreloadedSAs;
            }
        }
        [GarroraCacheFlag]
        public bool Batches_CACHED;
        private List<TBatchLocationLink> _Batches = null;
        public List<TBatchLocationLink> Batches
        {
            get
            {
                if (!Batches_CACHED)
                {
                    // A further independent load through TBatchLocationLink.GetList. MoveAllStock
                    // uses it to find the batches to move.
                    _Batches = TBatchLocationLink.GetList(ID);
                    Batches_CACHED = true;
                }
                return _Batches;
            }
        }
        [GarroraCacheFlag]
        public bool Batches_PreloadedSAs_CACHED;
        private List<TBatchLocationLink> _Batches_PreloadedSAs = null;
        public List<TBatchLocationLink> Batches_PreloadedSAs
        {
            get
            {
                if (!Batches_PreloadedSAs_CACHED)
                {
                    // Same preload pattern again, built on its own TBatchLocationLink.GetList
                    // load.
                    _Batches_PreloadedSAs = TBatchLocationLink.GetList(ID);

                    // get list of SAs for product
                    // loop through, patching in to batchlink (via dictionary speed enhancement)
                    var dictionary = GetPreloadSADictionary();
                    foreach (var item in _Batches_PreloadedSAs)
                    {
                        if (dictionary.ContainsKey(item.ID)) item.PatchInStockStuff(dictionary[item.ID]);
                        else item.PatchInStockStuff(new List<TStockAllocation>());
                    }

                    Batches_PreloadedSAs_CACHED = true;
                }
                return _Batches_PreloadedSAs;
            }
        }
        [GarroraCacheFlag]
        public bool StockAllocations_CACHED;
        private List<TStockAllocation> _StockAllocations = null;
        /// <summary>
        /// List of StockAllocations for the product
        /// </summary>
        public List<TStockAllocation> StockAllocations
        {
            get
            {
                if (!StockAllocations_CACHED)
                {
                    // Loaded with the flag false. The ForAnalysis variant below passes true and
                    // includes deleted allocations.
                    _StockAllocations = TStockAllocation.GetListByProduct(ID, false);
                    StockAllocations_CACHED = true;
                }
                return _StockAllocations;
            }
        }
        [GarroraCacheFlag]
        public bool StockAllocations_IncludingDeleted_ForAnalysis_CACHED;
        private List<TStockAllocation> _StockAllocations_IncludingDeleted_ForAnalysis = null;
        /// <summary>
        /// List of StockAllocations for the product, including deleted ones
        /// </summary>
        public List<TStockAllocation> StockAllocations_IncludingDeleted_ForAnalysis
        {
            get
            {
                if (!StockAllocations_IncludingDeleted_ForAnalysis_CACHED)
                {
                    _StockAllocations_IncludingDeleted_ForAnalysis = TStockAllocation.GetListByProduct(ID, true);
                    StockAllocations_IncludingDeleted_ForAnalysis_CACHED = true;
                }
                return _StockAllocations_IncludingDeleted_ForAnalysis;
            }
        }

        #region create & destroy

        /// <summary>
        /// Constructor
        /// </summary>
        public TProduct()
            : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TProduct(int ItemID) : this(ItemID, eReadOptions.Archived) { }

        /// <summary>
        /// History is switched off for products. The record is read only for a positive ID, so the
        /// parameterless constructor (ID -1) gives an empty product with field defaults such as kg
        /// and NonStock.
        /// </summary>
        public TProduct(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }

        #endregion

        /// <summary>
        /// Calculates the SellPrice or the Markup
        /// </summary>
        private void RecalculateSellPriceOrMarkup()
        {
            // Keeps price, markup and base consistent. Fixed: Markup = (SellPrice − BasePrice) /
            // BasePrice × 100 rounded to 2 places, so base 50 and sell 60 give 20, and a zero base
            // leaves Markup as it is to avoid dividing by zero. Calculated: SellPrice = BasePrice
            // + BasePrice × Markup / 100, rounded to the configured places. Fields are written
            // directly, so no further notifications are raised.
            if (FixedSellingPrice)
            {
                //Got fixed so calculate for the current markup
                if (_BasePrice != 0)
                {
                    _Markup = Garrora.Utilities.Rounding.Round(((_SellPrice - _BasePrice) / _BasePrice) * 100, 2);
                }
            }
            else
            {
                //Calculated so calulcate for the current sell price
                _SellPrice = Garrora.Utilities.Rounding.Round(_BasePrice + (_BasePrice * Markup) / 100, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
            }
        }

        #region static list get queries

        /// <summary>
        /// IDs are passed to DataHelper.Chunker with a chunkSize of 100, one query runs per chunk,
        /// and the rows of all queries are appended in order. When the list passed in is empty, -1
        /// is added to that caller's list.
        /// </summary>
        public static List<TProduct> GetListNotInIds(List<int> ids)
        {
            var products = new List<TProduct>();
            int chunkSize = 100; //We have to break it up as the DB won't allow too many of these at a time.
            IEnumerable<IEnumerable<int>> productsChunks = Garrora.Utilities.DataHelper.Chunker(ids, chunkSize); //List available to add next chunk to
            if (ids.Count == 0)
            {
                //means there are no objects to exlcude, so its easier just to give it a result that will never be in the table
                ids.Add(-1);
            }
            foreach (IEnumerable<int> IDchunk in productsChunks)
            {
                // Each chunk's IDs are joined with commas into the NOT IN clause, and the {!dad}
                // token is formatted into the same statement.
                string sql = Sql.Format("select * from Product where Product.ID not in ({0}) {!dad}", String.Join(",", IDchunk));
                products.AddRange(GetList(sql, null, false));
            }
            return products;
        }

        /// <summary>
        /// Gets the list of products linked to a location
        /// </summary>
        public static List<TProduct> GetListByLocationID(int locationID)
        {
            // The three formatted table fragments are appended after the location filter in the
            // query below.
            string productTableName = Sql.Format("{!dad}", true, DatabaseTableName);
            string productLocationTableName = Sql.Format("{!dad}", true, TProductLocation.DatabaseTableName);
            string productLocationLinkTableName = Sql.Format("{!dad}", true, TProductLocationLink.DatabaseTableName);

            // Returns products that have a link row for the given location, with the category
            // description preloaded through the PRELOAD_CategoryDescription alias.
            var sqlText = Sql.Format("select Product.*, productcategory.description as PRELOAD_CategoryDescription from ((Product left join ProductLocationLink on (productlocationlink.ProductID = product.ID)) left join ProductLocation on (productlocation.ID = productlocationlink.ProductLocationID)) left join productcategory on (productcategory.id = product.productcategoryid) where productlocationlink.productlocationid = {0} " + productTableName + " " + productLocationTableName + " " + productLocationLinkTableName, locationID);
            return GetList(sqlText, null, true);
        }

        /// <summary>
        /// Gets a list of products in a TPriceList
        /// </summary>
        public static List<TProduct> GetListForTradePriceList(int tradeListID)
        {
            // Delegates with no search criteria, so every product in the trade price list is
            // returned.
            return GetListForTradePriceList(tradeListID, null);
        }
        /// <summary>
        /// Gets a list of products in a TPriceList and also does a simple query
        /// </summary>
        public static List<TProduct> GetListForTradePriceList(int tradeListID, TSearchCriteriaGroup searchGroup)
        {
            // Selects the product columns together with the trade price list columns under
            // PRELOAD_ aliases, so GetList can fill the preload fields in the same pass.
            var sqlText = "select productcategory.description as PRELOAD_CategoryDescription, product.*, ";
            sqlText += " ProductPricesTrade.DescriptionID AS PRELOAD_TradePrice_DescriptionID, ";
            sqlText += " ProductPricesTrade.FixedSellingPrice AS PRELOAD_TradePrice_FixedSellingPrice, ";
            sqlText += " ProductPricesTrade.UseBasePrice AS PRELOAD_TradePrice_UseBasePrice, ";
            sqlText += " ProductPricesTrade.SellPrice AS PRELOAD_TradePrice_SellPrice, ";
            sqlText += " ProductPricesTrade.Markup AS PRELOAD_TradePrice_Markup, ";
            sqlText += " ProductPricesTrade.CurrencyID AS PRELOAD_TradePrice_CurrencyID ";
            sqlText += "from (product INNER JOIN ProductPricesTrade ON ProductPricesTrade.[ProductID] = product.[ID]) left join productcategory on productcategory.id = product.productcategoryid ";
            // Only live rows are kept: product and trade price rows that are drafts, deleted or
            // archived are excluded.
            sqlText += "where ProductPricesTrade.[DescriptionID]=" + tradeListID.ToString() + " AND Product.[__Draft] = {false} ";
            sqlText += "and Product.[Deleted] = {false} and Product.[Archived] = {false}";
            sqlText += "and ProductPricesTrade.[Deleted] = {false} and ProductPricesTrade.[Archived] = {false} and ProductPricesTrade.[__Draft] = {false}";
            // Search criteria are combined with OR inside one bracketed group. Only the product
            // code, description and manufacturer's ref fields are recognised, each compared with
            // LIKE.
            if (searchGroup != null && searchGroup.Items.Count > 0)
            {
                sqlText += " AND (";
                bool first = true;
                foreach (TSearchItem item in searchGroup.Items)
                {
                    if (item is TSearchCriteriaItem)
                    {
                        // The criterion value is cast to string, null is treated as empty, and
                        // single quotes are doubled before the value is embedded in the LIKE
                        // clause.
                        string value = ((string)((TSearchCriteriaItem)item).Value ?? "").Replace("'", "''");
                        if ((item as TSearchCriteriaItem).Field == "Product Code|(string)|Product|ProductCode")
                        {
                            if(first == false)
                                sqlText += "OR ";
                            sqlText += "[Product].[ProductCode] LIKE '" + value + "' ";
                        }
                           
                        else if ((item as TSearchCriteriaItem).Field == "Description|(string)|Product|Description")
                        {
                            if (first == false)
                                sqlText += "OR ";
                            sqlText += "[Product].[Description] LIKE '" + value + "' ";
                        }
                        else if ((item as TSearchCriteriaItem).Field == "Manufacturer's Ref|(string)|Product|ManufacturersRef")
                        {
                            if (first == false)
                                sqlText += "OR ";
                            sqlText += "[Product].[ManufacturersRef] LIKE '" + value + "' ";
                        }
                        first = false;
                    }
                }
                sqlText += ") ";
            }
            sqlText = Sql.Format(sqlText);
            // Requests both the category and the trade price preloads, matching the aliased
            // columns selected above.
            return GetList(sqlText, null, true, true);
        }
        public static List<TProduct> GetListSQL(string sql)
        {
            // Runs the caller's SQL exactly as given, without any preload.
            return GetList(sql, null, false, false);
        }
        public static List<TProduct> GetList()
        {
            // Returns every row of the product table, including drafts, deleted and archived
            // products; the bulk helpers filter the result themselves.
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName), null, false);
        }
        public static List<TProduct> GetList(bool preloadCategory)
        {
            string sqlText;
            // With preloadCategory the category description is joined in; in both cases drafts,
            // deleted and archived products are excluded.
            if (preloadCategory)
            {
                sqlText = "select productcategory.description as PRELOAD_CategoryDescription, product.* ";
                sqlText += "from product left join productcategory on productcategory.id = product.productcategoryid ";
            }
            else
            {
                sqlText = "select product.* from product ";
            }
            sqlText += "where Product.[__Draft] = {false} ";
            sqlText += "and Product.[Deleted] = {false} and Product.[Archived] = {false}";
            sqlText = Sql.Format(sqlText);
            return GetList(sqlText, null, preloadCategory);
        }
        /// <summary>
        /// Returns the ProductID by the scanned barcode
        /// </summary>
        public static int? GetProductByBarcode(string barcode)
        {
            // Trims the input and queries only when every character is a digit 0–9; input such as
            // 12A4 returns null without a query. Returns the first matching ID.
            barcode = barcode.Trim();
            bool Is_a_number = true;
            foreach (char c in barcode)
            {
                if (c < '0' || c > '9')
                {
                    Is_a_number = false;
                }
            }
            if (Is_a_number)
            {
                return Sql.ExecuteGetFirstValue(Sql.Format("SELECT [ID] FROM [Product] WHERE [Barcode] = '" + barcode + "' {!dad}"));
            }
            return null;
        }
        public static int? GetProductIdByProductCode(string ProductCode)
        {
            // Trims the code and doubles single quotes before embedding it, then returns the first
            // matching ID.
            ProductCode = ProductCode.Trim();
            ProductCode = ProductCode.Replace("'", "''");
            return Sql.ExecuteGetFirstValue(Sql.Format("Select ID From Product Where ProductCode = '{0}' {!dad}", ProductCode));
        }
        /// <summary>
        /// Same filters as GetList(bool), plus the category ID, which is formatted into {0}.
        /// </summary>
        public static List<TProduct> GetList(int productCategory, bool preloadCategory)
        {
            string sqlText;
            if (preloadCategory)
            {
                sqlText = "select productcategory.description as PRELOAD_CategoryDescription, product.* ";
                sqlText += "from product left join productcategory on productcategory.id = product.productcategoryid ";
            }
            else
            {
                sqlText = "select product.* from product ";
            }
            sqlText += "where productcategoryid = {0} ";
            sqlText += "and Product.[__Draft] = {false} ";
            sqlText += "and Product.[Deleted] = {false} ";
            sqlText += "and Product.[Archived] = {false} ";
            sqlText = Sql.Format(sqlText, productCategory);
            return GetList(sqlText, null, preloadCategory);
        }
        #endregion

        #region static "do the product type logic" methods

        /// <summary>
        /// Applies a product to a purchase invoice or purchase credit item.
        /// </summary>
        /// <remarks>
        /// Fields on the item are set from the passed Product, using either copies or contextual reference, depending on Settings.
        /// </remarks>
        /// <param name="p">The product to apply</param>
        /// <param name="_piItem">Purchase item to apply to</param>      
        public static void SelectPIProduct(TProduct p, IPurchaseItem _piItem)
        {
            //All except description can be done here.

            //These simple all copy
            _piItem.ProductID = p.ID;
            // The unit of purchase starts from the product's unit of sale. The supplier lookup
            // below only uses the supplier's unit to raise the quantity, and never writes it to
            // the item.
            _piItem.UnitOfPurchase = p.UnitOfSale;

            //Description - but can't do '&' in here, has to be done by the poitem so that the & is in the
            //context of the PoItem text, not Product. Would leave odd characters as different fonts (eg Arial for Product and
            //Times for PurchaseNOte as its Text Fonts are different).
            Settings.Products.eSelectProductDescription sel = Settings.Products.SelectProductDescription;
            // Description modes: Description copies the plain description, NotesOnly copies the
            // notes, and any other mode combines description and notes as below.
            if (sel == Settings.Products.eSelectProductDescription.Description)
            {
                _piItem.Description = p.Description;
                _piItem.Description_Formatted = p.Description;
            }
            else if (sel == Settings.Products.eSelectProductDescription.NotesOnly)
            {
                _piItem.Description = p.Notes;
                _piItem.Description_Formatted = p.Notes_Formatted;
            }
            else
            {
                string strMatch = "<body>";
                // When the notes contain <body>, a styled paragraph holding the description is
                // inserted straight after the first <body> tag, so <html><body>x</body></html>
                // gets the description just before x. The formatted text is the description, a new
                // line, then the formatted notes.
                if (p.Notes.Contains(strMatch))
                {
                    int i = p.Notes.IndexOf("<body>");
                    string richNote = p.Notes;

                    //inserting the description & rich format it
                    var css = new StringBuilder();
                    css.Append(@"<style type=""text/css"">");
                    css.Append(@".cs5EFED22F{color:#000000;background-color:transparent;font-family:Times New Roman; font-size:12pt; font-weight:normal; font-style:normal; }");
                    css.Append(@"</style><span><p class=""cs95E872D0""><span class=""cs5EFED22F"">" + p.Description + @"</span></p></span><br>");
                    richNote = richNote.Insert(i + "<body>".Length, css.ToString());
                    _piItem.Description = richNote;

                    //multiline description with front that will act like default items
                    var desc = new StringBuilder();
                    desc.Append(p.Description);
                    desc.Append(Environment.NewLine);
                    desc.Append(p.Notes_Formatted);
                    _piItem.Description_Formatted = desc.ToString();
                }
                else if (!String.IsNullOrWhiteSpace(p.Notes_Formatted))
                {
                    // Notes without a body tag but with formatted text: only Description_Formatted
                    // is set, to the description line followed by the formatted notes; Description
                    // is left as it was.
                    var desc = new StringBuilder();
                    desc.AppendLine(p.Description);
                    desc.Append(p.Notes_Formatted);
                    _piItem.Description_Formatted = desc.ToString();
                }
                else
                {
                    // No formatted notes: a minimal HTML body wraps the description and the
                    // plain-text notes in two paragraphs.
                    _piItem.Description = "<body><p>" + p.Description + "</p><p>" + p.Notes_PlainText + "</p></body>";
                    _piItem.Description_Formatted = p.Description + Environment.NewLine + p.Notes_Formatted;
                }

            }

            //TaxCodeID is done here (so we can test the type in parent object first - see line below).
            bool doTaxCode = true;
            // The tax code is copied unless the parent's company has OverrideProductVATCode set. A
            // parent without a company, or one that does not implement IHasCompany, always takes
            // the product's code.
            if (_piItem.ParentObject != null && _piItem.ParentObject is IHasCompany && ((IHasCompany)_piItem.ParentObject).Company != null)
            {
                doTaxCode = !((IHasCompany)_piItem.ParentObject).Company.OverrideProductVATCode;
            }

            if (doTaxCode)
                _piItem.TaxCodeID = p.TaxCodeID;

            //Cost Price etc are done inside this method for below complex reasons.
            //if the PI has no Supplier, then its listed in its currency using getting discounts.
            //if the PI is linked to a product supplier, which has
            //a different currency - then the items cost price should be given in the .ParentObject.Currency and not
            //the p.Currency, hence the special code there.

            //get the value now based on default.
            decimal tempPrice = p.BasePrice;
            // The default price is BasePrice, converted into the invoice or credit currency when
            // that differs from the product's; for any other parent it is used as is.
            if (_piItem.ParentObject is TPurchaseInvoice)
            {
                if (p.Currency.ID != ((TPurchaseInvoice)_piItem.ParentObject).CurrencyID)
                {
                    tempPrice = Utils.ConvertBetweenCurrencies(p.BasePrice, p.Currency, ((TPurchaseInvoice)_piItem.ParentObject).Currency);
                }
            }
            else if (_piItem.ParentObject is TPurchaseCredit)
            {
                if (p.Currency.ID != ((TPurchaseCredit)_piItem.ParentObject).CurrencyID)
                {
                    tempPrice = Utils.ConvertBetweenCurrencies(p.BasePrice, p.Currency, ((TPurchaseCredit)_piItem.ParentObject).Currency);
                }
            }
            // The discount stays null unless BaseAndDiscount cost mode supplies one, so the item's
            // existing discount is kept otherwise.
            decimal? tempDiscount = null;

            //get this as default
            int tempUnitOfPurchase = 1;

            //
            //get a "supplier" price for this - if the parent object is not a valid object then assume no supplier
            //
            int supplierID = 0;
            // The supplier is the parent invoice's or credit's company. Any other parent, or none,
            // means no supplier pricing is looked up.
            if (_piItem.ParentObject != null)
            {
                if (_piItem.ParentObject is TPurchaseInvoice)
                {
                    supplierID = ((TPurchaseInvoice)_piItem.ParentObject).CompanyID;
                }
                else if (_piItem.ParentObject is TPurchaseCredit)
                {
                    supplierID = ((TPurchaseCredit)_piItem.ParentObject).CompanyID;
                }
            }
            // The part reference prefers the manufacturer's ref, and a supplier's non-empty
            // PartRef overrides it below.
            string tempPartReference;
            
            //check manurf ref first
            if (p.ManufacturersRef != "")
                tempPartReference = p.ManufacturersRef;
            else
                tempPartReference = p.ProductCode;

            // When the product has a supplier entry for that company, its unit of purchase and
            // non-empty PartRef are used. The price follows Settings.Purchasing.CostPriceMode:
            // BaseAndDiscount takes the supplier base price plus discount, BaseOnly the base
            // price, and any other mode the stored cost price.
            if (supplierID > 0)
            {
                TProductSupplier suppliedInfo = p.ProductSuppliers.Find(o => o.SupplierID == supplierID);
                if (suppliedInfo != null)
                {
                    tempUnitOfPurchase = suppliedInfo.UnitOfPurchase;
                    if (suppliedInfo.PartRef != "")
                        tempPartReference = suppliedInfo.PartRef;

                    //apply price depending on the method used.
                    decimal convertedCostPrice = suppliedInfo.CostPriceStored;
                    if (Settings.Purchasing.CostPriceMode == Settings.Purchasing.ePurchasingProductCostMode.BaseAndDiscount)
                    {
                        convertedCostPrice = suppliedInfo.BasePrice;
                        tempDiscount = suppliedInfo.Discount;
                    }
                    else if (Settings.Purchasing.CostPriceMode == Settings.Purchasing.ePurchasingProductCostMode.BaseOnly)
                    {
                        convertedCostPrice = suppliedInfo.BasePrice;
                    }
                    else
                    {
                        //Do not touch (start of this function got the base price, which is the correct one).
                    }

                    //change currency to the one of the parent object (ie the purchase invoice or credit).
                    if (_piItem.ParentObject is TPurchaseInvoice)
                    {
                        // Supplier prices are converted from the supplier entry's currency into
                        // the invoice's or credit's currency, and they replace the product-based
                        // default price.
                        if (((TPurchaseInvoice)_piItem.ParentObject).CurrencyID != suppliedInfo.Currency.ID)
                        {
                            tempPrice = Utils.ConvertBetweenCurrencies(convertedCostPrice, suppliedInfo.Currency, ((TPurchaseInvoice)_piItem.ParentObject).Currency);
                        }
                        else
                        {
                            tempPrice = convertedCostPrice;
                        }
                    }
                    else if (_piItem.ParentObject is TPurchaseCredit)
                    {
                        if (((TPurchaseCredit)_piItem.ParentObject).CurrencyID != suppliedInfo.Currency.ID)
                        {
                            tempPrice = Utils.ConvertBetweenCurrencies(convertedCostPrice, suppliedInfo.Currency, ((TPurchaseCredit)_piItem.ParentObject).Currency);
                        }
                        else
                        {
                            tempPrice = convertedCostPrice;
                        }
                    }
                }
            }

            //set the price now - goes last for this complex reason.
            _piItem.PriceEach = tempPrice;

            //set the discount if has a value
            if (tempDiscount != null)
                _piItem.Discount = (decimal)tempDiscount;

            //raise the quantity to the unit of purchase if it is lower
            if (_piItem.Quantity > 0)
            {
                // Only a positive quantity is raised, and only up to the unit of purchase:
                // quantity 3 with a unit of 10 becomes 10, while 0 stays 0.
                if(_piItem.Quantity < tempUnitOfPurchase)
                    _piItem.Quantity = tempUnitOfPurchase;
            }
            _piItem.PartReference = tempPartReference;

            //purchase nominal code
            if (!String.IsNullOrEmpty(p.PurchaseNominalCode))
            {
                // Nominal code, cost centre and department are copied together. An empty purchase
                // nominal code leaves all three item values untouched.
                _piItem.SageNominalCode = p.PurchaseNominalCode;
                _piItem.Sage200CostCentre = p.Sage200PurchaseCostCentre;
                _piItem.Sage200Dept = p.Sage200PurchaseDept;
            }

            // The accounts department is always copied, even when it is 0.
            _piItem.AccountsDepartment = p.AccountsDepartment;
        }

        /// <summary>
        /// Applies a product to a purchase order item.
        /// </summary>
        /// <remarks>
        /// Fields on the item are set from the passed Product, using either copies or contextual reference, depending on Settings.
        /// </remarks>
        /// <param name="p">The product to apply</param>
        /// <param name="_poItem">Order item to apply to</param>      
        /// <param name="locationID">The location to set to the item - if any. Replaces the standard Product Location</param>
        public static void SelectPOProduct(TProduct p, TPurchaseOrderItem _poItem, int? locationID, bool dolocking = false)
        {
            _poItem.ProductID = p.ID;

            // An explicit positive locationID wins. Otherwise an existing item location is kept
            // only if the item's product has a batch link or a product location link there; with
            // neither, or with no product on the item, it is reset to 0.
            if (locationID != null && locationID > 0)
            {
                _poItem.LocationID = (int)locationID;
            }
            else if (_poItem.LocationID > 0)
            {
                bool isLocationValid = false;
                if (_poItem.Product != null)
                {
                    //check to see if the product is linked to the location setg in the SAs
                    foreach (TBatchLocationLink bll in _poItem.Product.BatchLocationLinks)
                    {
                        if (bll.ProductLocationID == _poItem.LocationID)
                        {
                            isLocationValid = true;
                            break;
                        }
                    }
                    //If not check to see if the product is linked to the location setg in the link
                    if (!isLocationValid)
                    {
                        foreach (TProductLocationLink plLink in _poItem.Product.ProductLocationLinks)
                        {
                            if (plLink.ProductLocationID == _poItem.LocationID)
                            {
                                isLocationValid = true;
                                break;
                            }
                        }
                    }
                }
                if (!isLocationValid)
                {
                    // Defaulting to Undefined.
                    _poItem.LocationID = 0;
                }
            }

            //get this as default
            _poItem.PartReference = p.ProductCode;
            // The part reference and unit of purchase set here are provisional; both are
            // overwritten after the supplier lookup further down.
            _poItem.UnitOfPurchase = p.UnitOfSale;

            //Description - but can't do '&' in here, has to be done by the poitem so that the & is in the
            //context of the PoItem text, not Product. Would leave odd characters as different fonts (eg Arial for Product and
            //Times for PurchaseNOte as its Text Fonts are different).
            Settings.Products.eSelectProductDescription sel = Settings.Products.SelectProductDescription;
            // Same three description modes and body-tag insertion as SelectPIProduct.
            if (sel == Settings.Products.eSelectProductDescription.Description)
            {
                _poItem.Description = p.Description;
                _poItem.Description_Formatted = p.Description;
            }
            else if (sel == Settings.Products.eSelectProductDescription.NotesOnly)
            {
                _poItem.Description = p.Notes;
                _poItem.Description_Formatted = p.Notes_Formatted;
            }
            else
            {
                string strMatch = "<body>";
                if (p.Notes.Contains(strMatch))
                {
                    int i = p.Notes.IndexOf("<body>");
                    string richNote = p.Notes;

                    //inserting the description & rich format it
                    var css = new StringBuilder();
                    css.Append(@"<style type=""text/css"">");
                    css.Append(@".cs5EFED22F{color:#000000;background-color:transparent;font-family:Times New Roman; font-size:12pt; font-weight:normal; font-style:normal; }");
                    css.Append(@"</style><span><p class=""cs95E872D0""><span class=""cs5EFED22F"">" + p.Description + @"</span></p></span><br>");
                    richNote = richNote.Insert(i + "<body>".Length, css.ToString());
                    _poItem.Description = richNote;

                    //multiline description with front that will act like default items
                    var desc = new StringBuilder();
                    desc.Append(p.Description);
                    desc.Append(Environment.NewLine);
                    desc.Append(p.Notes_Formatted);
                    _poItem.Description_Formatted = desc.ToString();
                }
                else if (!String.IsNullOrWhiteSpace(p.Notes_Formatted))
                {
                    var desc = new StringBuilder();
                    desc.AppendLine(p.Description);
                    desc.Append(p.Notes_Formatted);
                    _poItem.Description_Formatted = desc.ToString();
                }
                else
                {
                    _poItem.Description = "<body><p>" + p.Description + "</p><p>" + p.Notes_PlainText + "</p></body>";
                    _poItem.Description_Formatted = p.Description + Environment.NewLine + p.Notes_Formatted;
                }
            }

            // The tax code is copied without the company override check that the invoice helpers
            // apply.
            _poItem.TaxCodeID = p.TaxCodeID;

            //nominal code
            if (!String.IsNullOrEmpty(p.PurchaseNominalCode))
            {
                // As for purchase invoices, the nominal code, cost centre and department are
                // copied together only when the purchase nominal code is non-empty.
                _poItem.SageNominalCode = p.PurchaseNominalCode;
                _poItem.Sage200CostCentre = p.Sage200PurchaseCostCentre;
                _poItem.Sage200Dept = p.Sage200PurchaseDept;
            }

            //
            //get a supplier price for this
            //
            int supplierID = 0;
            if (_poItem.ParentObject != null)
            {
                // The parent is cast to TPurchaseOrder, and its company is the supplier looked up
                // below.
                supplierID = ((TPurchaseOrder)_poItem.ParentObject).CompanyID;
            }

            //get this as default
            decimal tempPrice = p.BasePrice;

            // The default price is the product's BasePrice, converted into the order's currency
            // when the two differ.
            if (p.Currency.ID != ((TPurchaseOrder)_poItem.ParentObject).CurrencyID)
            {
                tempPrice = Utils.ConvertBetweenCurrencies(p.BasePrice, p.Currency, ((TPurchaseOrder)_poItem.ParentObject).Currency);
            }

            decimal? tempDiscount = null;
            int tempUnitOfPurchase = 1;
            string tempPartReference;

            //check manurf ref first
            if (p.ManufacturersRef != "")
                tempPartReference = p.ManufacturersRef;
            else
                tempPartReference = p.ProductCode;

            if (supplierID > 0)
            {
                TProductSupplier suppliedInfo = p.ProductSuppliers.Find(o => o.SupplierID == supplierID);
                // The supplier entry supplies the unit of purchase, part ref and price by cost
                // mode, as for purchase invoices, with the price converted from the supplier's
                // currency into the order's.
                if (suppliedInfo != null)
                {
                    TPurchaseOrder purInv = ((TPurchaseOrder)_poItem.ParentObject);
                    tempUnitOfPurchase = suppliedInfo.UnitOfPurchase;
                    if (suppliedInfo.PartRef != "")
                        tempPartReference = suppliedInfo.PartRef;

                    //apply price depending on the method used.
                    decimal convertedCostPrice = suppliedInfo.CostPriceStored;
                    if (Settings.Purchasing.CostPriceMode == Settings.Purchasing.ePurchasingProductCostMode.BaseAndDiscount)
                    {
                        convertedCostPrice = suppliedInfo.BasePrice;
                        tempDiscount = suppliedInfo.Discount;
                    }
                    else if (Settings.Purchasing.CostPriceMode == Settings.Purchasing.ePurchasingProductCostMode.BaseOnly)
                    {
                        convertedCostPrice = suppliedInfo.BasePrice;
                    }

                    if (purInv.CurrencyID != suppliedInfo.Currency.ID)
                    {
                        tempPrice = Utils.ConvertBetweenCurrencies(convertedCostPrice, suppliedInfo.Currency, ((TPurchaseOrder)_poItem.ParentObject).Currency);
                    }
                    else
                    {
                        tempPrice = convertedCostPrice;
                    }
                }
            }

            //set the price now - goes last for this complex reason.
            _poItem.PriceEach = tempPrice;

            //set the discount if has a value
            if (tempDiscount != null)
                _poItem.Discount = (decimal)tempDiscount;

            //set the unit of purchase from the query above & check quantity is valid.
            _poItem.UnitOfPurchase = tempUnitOfPurchase;
            // Unlike SelectPIProduct, the item's unit of purchase is first set to the supplier's
            // unit, or 1 without a supplier entry. A positive quantity is then raised to that
            // unit, so 4 with a unit of 6 becomes 6.
            if (_poItem.Quantity > 0)
            {
                if (_poItem.Quantity < tempUnitOfPurchase)
                    _poItem.Quantity = tempUnitOfPurchase;
            }
            _poItem.PartReference = tempPartReference;
            _poItem.AccountsDepartment = p.AccountsDepartment;
        }

        /// <summary>
        /// Applies a product to a new sales item and returns the resulting values.
        /// </summary>
        public static AppliedProductInfo GetSalesAppliedProductInfo<T>(Garrora.Interfaces.IHasMaterialItems objectWithMaterials, int productID, decimal qty, int? locationID = null) where T : Garrora.Interfaces.IMaterialItem, new()
        {
            // Builds a throwaway item of type T attached to the given parent, applies the product
            // with the full SelectProduct logic, and copies the resulting figures into an
            // AppliedProductInfo. The parent must implement IHasCompany so customer prices can be
            // looked up.
            IMaterialItem _item = new T();

            if (!(objectWithMaterials is Garrora.Interfaces.IHasCompany))
            {
                throw new GarroraDeveloperException("'objectWithMaterials' parameter does not implement IHasCompany interface");
            }

            _item.ItemType = Garrora.eItemType.Material;
            _item.ParentObject = objectWithMaterials as TBase;
            _item.Quantity = qty;
            AppliedProductInfo info = new AppliedProductInfo();
            info.Type = AppliedProductInfo.eType.Sales;
            TProduct p = null;

            try
            {
                if (productID > 0)
                {
                    // The product is read with Any_USE_WITH_CARE. A missing record or a
                    // non-positive ID leaves p null, and the info is returned without product
                    // values.
                    p = new TProduct(productID, eReadOptions.Any_USE_WITH_CARE);
                }
            }
            catch (RecordNotFoundException)
            {
            }

            if (p != null)
            {
                // Customer and category overrides are attached before SelectProduct so the pricing
                // rules see them. The product is applied with overwriteValues true and no locking.
                RefreshCustomerPrices(objectWithMaterials, p);
                SelectProduct(_item, p, locationID, true, false);

                //fill the info container
                info.ValuesSet = true;

                // Every value is read back from the item after the product was applied, so the
                // settings-driven price, markup and cost modes are reflected in the result.
                info.ProductCode = p.ProductCode;
                info.PriceEach = _item.Price;
                info.MarkupDiscount = _item.Markup;
                info.CostEach = _item.CostEach;
                info.Description = _item.Description_PlainText;
                info.SalesEach = _item.SellEachPrice;
                info.SalesTotal = _item.Total;
                info.CostTotal = _item.CostTotal;
                info.UnitOfSale = _item.UnitOfSale;
                info.TaxCodeID = _item.TaxCodeID;
                info.SetMatrialRef(_item);
            }
            return info;
        }

        public static void RefreshCustomerPrices(Garrora.Interfaces.IHasMaterialItems objectWithMaterials, TProduct p)
        {
            // Does nothing when the parent has no company or p is null. Otherwise the first
            // customer price for this customer and product and the first category price for the
            // product's category and customer are attached. Both can be set, and pricing then
            // prefers the customer price; an override is left as it was when no row is found.
            int? customerID = (((IHasCompany)objectWithMaterials).Company == null) ? (int?)null : ((IHasCompany)objectWithMaterials).Company.ID;
            if (customerID != null && p != null)
            {
                var temp = TProductPricesCustomer.GetListByCustomerIDProductID((int)customerID, p.ID);
                if (temp.Count > 0)
                {
                    p.CustomerPriceOverride = temp[0];
                }
                var tempCat = TProductPricesCustomerCategory.GetListByCategoryIDCustomerID(p.ProductCategoryID, (int)customerID);
                if (tempCat.Count > 0)
                {
                    p.CustomerCategoryPriceOverride = tempCat[0];
                }
            }
        }

        /// <summary>
        /// Applies a product to a new purchase order item and returns the resulting values.
        /// </summary>
        public static AppliedProductInfo GetPurchaseAppliedProductInfo(TPurchaseOrder po, int productID, decimal qty)
        {
            // Uses a temporary purchase order item on the given order. ProductCode takes the part
            // reference (supplier ref, manufacturer's ref or code), MarkupDiscount the discount,
            // UnitOfSale the unit of purchase, and SalesTotal the item's nett total.
            TPurchaseOrderItem _item = new TPurchaseOrderItem();
            _item.ParentObject = po;
            _item.Quantity = qty;
            AppliedProductInfo info = new AppliedProductInfo();
            info.Type = AppliedProductInfo.eType.Purchase;
            TProduct p = null;
            try
            {
                if (productID > 0)
                {
                    p = new TProduct(productID, eReadOptions.Any_USE_WITH_CARE);
                }
            }
            catch (RecordNotFoundException)
            {
            }

            if (p != null)
            {
                // Applied without a location override and without locking.
                SelectPOProduct(p, _item, null);

                //fill the info container
                info.ValuesSet = true;
                info.ProductCode = _item.PartReference;
                info.PriceEach = _item.PriceEach;
                info.MarkupDiscount = _item.Discount;
                info.Description = _item.Description_PlainText;
                info.UnitOfSale = _item.UnitOfPurchase;
                info.TaxCodeID = _item.TaxCodeID;
                info.SalesTotal = _item.TotalNett;
                info.SetMatrialRef(_item);
            }
            return info;
        }


        /// <summary>
        /// Applies a product to a sales item.
        /// </summary>
        /// <param name="overwriteValues">If true, default, the code, unit of sale and description will be set from the Product.</param>
        public static void SelectProduct(IMaterialItem _item, TProduct p, int? locationID, bool overwriteValues = true, bool dolocking = false)
        {
            if (p != null)
            {
                // With dolocking the item has to be locked successfully or nothing happens.
                // Without it, locking is skipped entirely.
                if (!dolocking || _item.Lock(false))
                {
                    //Check the privileges before applying the product.
                    if (_item is TBase)
                    {
                        TBase itemBase = (TBase)_item;
                        // Items that are TBase go through the privilege check for the
                        // SelectProduct action first, and a refusal returns before any field
                        // changes.
                        if (!itemBase.CheckPrivilgesOnPropertyChange(itemBase, "SelectProduct", p))
                        {
                            return;
                        }
                    }

                    // The dispatched quantity, and whether the current product is a stock product,
                    // are captured before anything changes so they can be restored at the end
                    // under the condition checked there.
                    decimal savedDispatchedStockQuantity = _item.DispatchedStockQty;
                    bool needsDispatchBack = _item.Product != null && _item.Product.ProductType == TProduct.eProductType.Stock;


                    // With locking, the item is explicitly marked changed.
                    if (dolocking)
                        ((TBase)_item).SetSomethingChanged();

                    #region apply values
                    // With overwriteValues false, the item's part ref, unit of sale and
                    // description stay as they are; everything after this block still applies.
                    if (overwriteValues)
                    {
                        _item.PartRef = p.ProductCode;
                        _item.UnitOfSale = p.UnitOfSale;
                        //Description - but can't do '&' in here, has to be done by the item so that the & is in the
                        //context of the item text, not Product. Would leave odd characters as different fonts (eg Arial for Product and
                        //Times for SalesNOte as its Text Fonts are different).
                        Settings.Products.eSelectProductDescription sel = Settings.Products.SelectProductDescription;
                        // Description mode also sets Description_PlainText; the other modes leave
                        // it alone.
                        if (sel == Settings.Products.eSelectProductDescription.Description)
                        {
                            _item.Description = p.Description;
                            _item.Description_Formatted = p.Description;
                            _item.Description_PlainText = p.Description;
                        }
                        else if (sel == Settings.Products.eSelectProductDescription.NotesOnly)
                        {
                            _item.Description_Formatted = p.Notes_Formatted;
                            _item.Description = p.Notes;
                        }
                        else
                        {
                            string strMatch = "<body>";
                            if (p.Notes.Contains(strMatch))
                            {
                                int i = p.Notes.IndexOf("<body>");
                                string richNote = p.Notes;

                                //inserting the description & rich format it
                                var css = new StringBuilder();
                                css.Append(@"<style type=""text/css"">");
                                css.Append(@".cs5EFED22F{color:#000000;background-color:transparent;font-family:Times New Roman; font-size:12pt; font-weight:normal; font-style:normal; }");
                                css.Append(@"</style><span><p class=""cs95E872D0""><span class=""cs5EFED22F"">" + p.Description + @"</span></p></span><br>");
                                richNote = richNote.Insert(i + "<body>".Length, css.ToString());
                                _item.Description = richNote;

                                //multiline description with front that will act like default items
                                var desc = new StringBuilder();
                                desc.Append(p.Description);
                                desc.Append(Environment.NewLine);
                                desc.Append(p.Notes_Formatted);
                                _item.Description_Formatted = desc.ToString();
                            }
                            else if (!String.IsNullOrWhiteSpace(p.Notes_Formatted))
                            {
                                var desc = new StringBuilder();
                                desc.AppendLine(p.Description);
                                desc.Append(p.Notes_Formatted);
                                _item.Description_Formatted = desc.ToString();
                            }
                            else
                            {
                                _item.Description = "<body><p>" + p.Description + "</p><p>" + p.Notes_PlainText + "</p></body>";
                                // The formatted text here joins the description with the
                                // plain-text notes, whereas the purchase helpers use the formatted
                                // notes in this case.
                                _item.Description_Formatted = p.Description + Environment.NewLine + p.Notes_PlainText;
                            }

                        }
                    }
                    #endregion

                    //TaxCodeID is done here (so we can test the type in parent object first - see line below).
                    bool doTaxCode = true;
                    // Same tax rule as for purchase invoices: the company's
                    // OverrideProductVATCode, when present, keeps the item's own tax code.
                    if (_item.ParentObject != null && _item.ParentObject is IHasCompany && ((IHasCompany)_item.ParentObject).Company != null)
                    {
                        doTaxCode = !((IHasCompany)_item.ParentObject).Company.OverrideProductVATCode;
                    }

                    if (doTaxCode)
                        _item.TaxCodeID = p.TaxCodeID;

                    //Nominal Code, a few fields altered here
                    if (_item is IHasNominalCode)
                    {
                        // Only items implementing IHasNominalCode take the sales nominal code, and
                        // only when it is neither null nor empty, together with the matching cost
                        // centre and department.
                        if (p.SalesNominalCode != null && p.SalesNominalCode != "")
                        {
                            ((IHasNominalCode)_item).SageNominalCode = p.SalesNominalCode;
                            ((IHasNominalCode)_item).Sage200CostCentre = p.Sage200SalesCostCentre;
                            ((IHasNominalCode)_item).Sage200Dept = p.Sage200SalesDept;
                        }
                    }

                    #region alterations for variables

                    // The commission rate is copied as it stands, including 0.
                    if (_item is IHasCommissionRate)
                        ((IHasCommissionRate)_item).CommissionRate = p.CommissionRate;

                    //Product allocation is something we need to apply for jobsheets and invoices
                    if (_item is IHasStockAllocation)
                    {
                        // For items with stock allocation, the current item quantity becomes the
                        // allocation quantity. A missing allocation is created, parented to the
                        // item, added and set to control stock. An existing one is set to control
                        // stock and its stock controller ID, table and item ID are cleared.
                        decimal currentAllocatedQuantity = _item.Quantity;
                        if (_item is IHasStockAllocation && ((IHasStockAllocation)_item).ProductAllocation == null)
                        {
                            ((IHasStockAllocation)_item).ProductAllocation = new TProductAllocation();
                            ((IHasStockAllocation)_item).ProductAllocation.ParentObject = (TBase)_item;
                            ((IHasStockAllocation)_item).ProductAllocation.Add();
                            ((IHasStockAllocation)_item).ProductAllocation.ControlsStock = true;
                        }
                        else if (_item is IHasStockAllocation)
                        {
                            ((IHasStockAllocation)_item).ProductAllocation.ControlsStock = true;
                            ((IHasStockAllocation)_item).ProductAllocation.StockControllerID = 0;
                            ((IHasStockAllocation)_item).ProductAllocation.StockControllerTable = "";
                            ((IHasStockAllocation)_item).ProductAllocation.StockControllerItemID = 0;
                        }
                        // Quantity and product ID are assigned after the allocation exists,
                        // whichever branch created it.
                        if (_item is IHasStockAllocation)
                            ((IHasStockAllocation)_item).ProductAllocation.Quantity = currentAllocatedQuantity;
                        if (_item is IHasStockAllocation)
                            ((IHasStockAllocation)_item).ProductAllocation.ProductID = p.ID;
                    }
                    //It's not necessarily a "stockAloacation" object, so pass on the product ID
                    else if (_item is IHasProduct)
                    {
                        ((IHasProduct)_item).ProductID = p.ID;
                    }

                    // Items that track an accounts department take the product's value.
                    if (_item is IHasAccountsDepartment)
                        ((IHasAccountsDepartment)_item).AccountsDepartment = p.AccountsDepartment;
                    // Same location rule as SelectPOProduct: a positive locationID wins; otherwise
                    // an existing location must match one of the product's batch or product
                    // location links, or it becomes 0.
                    if (_item != null && locationID != null && locationID > 0)
                    {
                        _item.LocationID = (int)locationID;
                    }
                    else if (_item != null && _item.LocationID > 0)
                    {
                        bool isLocationValid = false;
                        if (_item.Product != null)
                        {
                            //check to see if the product is linked to the location setg in the SAs
                            foreach (TBatchLocationLink bll in _item.Product.BatchLocationLinks)
                            {
                                if (bll.ProductLocationID == _item.LocationID)
                                {
                                    isLocationValid = true;
                                    break;
                                }
                            }
                            //If not check to see if the product is linked to the location setg in the link
                            if (!isLocationValid)
                            {
                                foreach (TProductLocationLink plLink in _item.Product.ProductLocationLinks)
                                {
                                    if (plLink.ProductLocationID == _item.LocationID)
                                    {
                                        isLocationValid = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!isLocationValid)
                        {
                            // Defaulting to Undefined.
                            _item.LocationID = 0;
                        }
                    }

                    //Set the default supplier of the product
                    if (_item is IItemHasSupplier)
                    {
                        // Items that track a supplier take the product's default supplier, when
                        // one is flagged; otherwise they keep their current supplier.
                        if (p.ProductSuppliers.Count > 0)
                        {
                            var defaultProdSupp = p.ProductSuppliers.Find(o => o.IsDefault);
                            if (defaultProdSupp != null)
                            {
                                ((IItemHasSupplier)_item).SupplierID = defaultProdSupp.SupplierID;
                            }
                        }
                    }
                    #endregion

                    //there are now the pricing protocols after this must be an AFTER everything las due to the markup/price stuff
                    //ie changing unit of purchases, sale prices stuff etc
                    decimal tempCostPrice = p.BasePrice;
                    // Pricing starts from the product's own base price, sell price, markup, last
                    // cost, average cost and currency; reading AverageCost runs its database query
                    // here.
                    decimal tempSalePrice = p.SellPrice;
                    decimal tempMarkup = p.Markup;
                    decimal tempLastCost = p.LastCost;
                    decimal? tempAvgCost = p.AverageCost;
                    TCurrency tempCurrency = p.Currency;
                    #region context specific pricing overrides
                    // Calculate Context-sensitive prices - trade/customer price list prices and from the Default Prices.

                    //The trade price has priority, then the customer price, then the customer category price
                    if (p.HasContextTradePrice)
                    {
                        // A fixed trade price becomes both cost and sale price, with zero markup
                        // and the price list's currency. Otherwise the trade markup is applied to
                        // BasePrice or SellPrice and rounded with Round's default precision, and
                        // the cost is that starting price: UseBasePrice with base 40 and markup 25
                        // gives cost 40 and sale 50.
                        if (p.PRELOAD_TradePrice_FixedSellingPrice)
                        {
                            tempMarkup = 0;
                            tempCostPrice = p.PRELOAD_TradePrice_SellPrice;
                            tempSalePrice = p.PRELOAD_TradePrice_SellPrice;
                            tempCurrency = p.ContextTradePrice_Currency;
                        }
                        else
                        {
                            if (p.PRELOAD_TradePrice_UseBasePrice)
                            {
                                tempMarkup = p.PRELOAD_TradePrice_Markup;
                                tempCostPrice = p.BasePrice;
                                tempSalePrice = Garrora.Utilities.Rounding.Round(p.BasePrice + ((p.BasePrice * tempMarkup) / 100));
                            }
                            else
                            {
                                tempMarkup = p.PRELOAD_TradePrice_Markup;
                                tempCostPrice = p.SellPrice;
                                tempSalePrice = Garrora.Utilities.Rounding.Round(p.SellPrice + ((p.SellPrice * tempMarkup) / 100));
                            }
                        }
                    }
                    else if (p.CustomerPriceOverride != null)
                    {
                        // The customer override follows the same rules as the trade price, using
                        // its fixed flag, UseBasePrice, markup and currency.
                        if (p.CustomerPriceOverride.FixedSellingPrice)
                        {
                            tempMarkup = 0;
                            tempCostPrice = p.CustomerPriceOverride.SellPrice;
                            tempSalePrice = p.CustomerPriceOverride.SellPrice;
                            tempCurrency = p.ContextCustomerPrice_Currency;
                        }
                        else
                        {
                            if (p.CustomerPriceOverride.UseBasePrice)
                            {
                                tempMarkup = p.CustomerPriceOverride.Markup;
                                tempCostPrice = p.BasePrice;
                                tempSalePrice = Garrora.Utilities.Rounding.Round(p.BasePrice + ((p.BasePrice * tempMarkup) / 100));
                            }
                            else
                            {
                                tempMarkup = p.CustomerPriceOverride.Markup;
                                tempCostPrice = p.SellPrice;
                                tempSalePrice = Garrora.Utilities.Rounding.Round(p.SellPrice + ((p.SellPrice * tempMarkup) / 100));
                            }
                        }
                    }
                    else if (p.CustomerCategoryPriceOverride != null)
                    {
                        // CalcFromBase starts from BasePrice and any other type from SellPrice;
                        // the currency stays the product's.
                        if (p.CustomerCategoryPriceOverride.PriceType == TProductPricesCustomerCategory.ePriceType.CalcFromBase)
                        {
                            tempMarkup = p.CustomerCategoryPriceOverride.Markup;
                            tempCostPrice = p.BasePrice;
                            tempSalePrice = Garrora.Utilities.Rounding.Round(p.BasePrice + ((p.BasePrice * tempMarkup) / 100));
                        }
                        else
                        {
                            tempMarkup = p.CustomerCategoryPriceOverride.Markup;
                            tempCostPrice = p.SellPrice;
                            tempSalePrice = Garrora.Utilities.Rounding.Round(p.SellPrice + ((p.SellPrice * tempMarkup) / 100));
                        }
                    }

                    //This all runs after the "overrides"
                    if (_item.ParentObject != null)
                    {
                        // The parent must implement IHasMaterialItems. Cost, sale and average cost
                        // are converted from the price's currency into the parent's when they
                        // differ, and the average cost conversion reads p.AverageCost, which
                        // queries again.
                        TCurrency parentCurrency = ((Garrora.Interfaces.IHasMaterialItems)_item.ParentObject).Currency;
                        //Convert the prices into the currency of the parent object.
                        if (parentCurrency.ID != tempCurrency.ID)
                        {
                            tempCostPrice = Utils.ConvertBetweenCurrencies(tempCostPrice, tempCurrency, parentCurrency);
                            tempSalePrice = Utils.ConvertBetweenCurrencies(tempSalePrice, tempCurrency, parentCurrency);
                            if (tempAvgCost != null)
                            {
                                tempAvgCost = Utils.ConvertBetweenCurrencies((decimal)p.AverageCost, tempCurrency, parentCurrency);
                            }
                        }

                        // The last cost is converted separately from its own currency. If that
                        // currency record is missing, the unconverted last cost is kept.
                        if (parentCurrency.ID != p.LastCostCurrencyID)
                        {
                            try
                            {
                                TCurrency ccy = new TCurrency(p.LastCostCurrencyID, eReadOptions.Archived);
                                tempLastCost = Utils.ConvertBetweenCurrencies(p.LastCost, ccy, parentCurrency);
                            }
                            catch (RecordNotFoundException)
                            {
                            }
                        }
                    }
                    #endregion
                    #region apply prices
                    // Any price-list context uses PriceListSellPriceMode. CopyBaseAndMarkup puts
                    // the starting price and the markup on the item; any other mode puts the final
                    // sale price on it with zero markup.
                    if (p.HasContextTradePrice || p.CustomerPriceOverride != null || p.CustomerCategoryPriceOverride != null)
                    {
                        if (Settings.Products.PriceListSellPriceMode == Settings.Products.eProductPriceListSellMode.CopyBaseAndMarkup)
                        {
                            _item.Price = tempCostPrice;
                            _item.Markup = tempMarkup;
                        }
                        else
                        {
                            _item.Markup = 0;
                            _item.Price = tempSalePrice;
                        }
                    }
                    else if (Settings.Products.SellPriceMode == Settings.Products.eProductSellMode.BasePrice)
                    {
                        // Without a price-list context, SellPriceMode decides. Its BasePrice and
                        // SellPrice modes set only the price and leave the item's markup
                        // untouched.
                        _item.Price = tempCostPrice;
                    }
                    else if (Settings.Products.SellPriceMode == Settings.Products.eProductSellMode.SellPrice)
                    {
                        _item.Price = tempSalePrice;
                    }
                    else if (Settings.Products.SellPriceMode == Settings.Products.eProductSellMode.CopyBaseAndMarkup)
                    {
                        _item.Price = tempCostPrice;
                        _item.Markup = tempMarkup;
                    }

                    //cost pricing is easy
                    if (Settings.Products.CostPriceMode == Settings.Products.eProductCostMode.BasePrice)
                    {
                        // In BasePrice cost mode, any price-list context costs the item at the
                        // product's unconverted BasePrice, because the starting price may have
                        // been a sell price; otherwise the converted starting price is used.
                        if (p.HasContextTradePrice || p.CustomerPriceOverride != null || p.CustomerCategoryPriceOverride != null) // apply BasePrice for pricelist/customer price lists
                        {
                            _item.CostEach = p.BasePrice;
                        }
                        else
                        {
                            _item.CostEach = tempCostPrice;
                        }
                    }
                    else if (Settings.Products.CostPriceMode == Settings.Products.eProductCostMode.LastCost)
                    {
                        // LastCost mode uses the last cost converted into the parent's currency
                        // when that was possible.
                        _item.CostEach = tempLastCost;
                    }
                    else if (Settings.Products.CostPriceMode == Settings.Products.eProductCostMode.AverageCost && tempAvgCost != null)
                    {
                        // AverageCost mode leaves CostEach untouched when the product has no
                        // average cost.
                        _item.CostEach = (decimal)tempAvgCost;
                    }
                    #endregion

                    // The saved dispatched quantity is put back when the item previously held a
                    // stock product and now reports no product, or when its product is not a stock
                    // product.
                    if ((needsDispatchBack && _item.Product == null) || (_item.Product != null && _item.Product.ProductType != Garrora.Data.TProduct.eProductType.Stock))
                        _item.DispatchedStockQty = savedDispatchedStockQuantity;
                }
            }
        }
        #endregion

        #region ImportQB
        /// <summary>
        /// Returns the first matching product ID, or 0 when none matches. A non-null value has its
        /// single quotes doubled before it is embedded.
        /// </summary>
        public static int GetIDForQBListID(string QBListID)
        {
            string sql = "";

            if (QBListID != null)
                QBListID = QBListID.Replace("'", "''");
            sql = Sql.Format("select ID from [Product] where [QBListID] = '{0}' {!dad}", QBListID);

            if (sql != "")
            {
                var val = Sql.ExecuteGetFirstValue(sql);
                if (val == null)
                    return 0;
                else
                    return (int)val;
            }
            return 0;
        }
        /// <summary>
        /// Empty or null input returns 0 without querying; otherwise the first product with exactly
        /// this code is returned, or 0.
        /// </summary>
        public static int GetIDForProductCode(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
                return 0;

            string sql = "";
            productCode = productCode.Replace("'", "''");
            sql = Sql.Format("select ID from [Product] where [ProductCode] = '{0}' {!dad}", productCode);

            if (sql != "")
            {
                var val = Sql.ExecuteGetFirstValue(sql);
                if (val == null)
                    return 0;
                else
                    return (int)val;
            }
            return 0;
        }
        /// <summary>
        /// Same lookup as GetIDForProductCode, matching the description exactly.
        /// </summary>
        public static int GetIDForDescription(string desc)
        {
            if (string.IsNullOrEmpty(desc))
                return 0;

            string sql = "";
            desc = desc.Replace("'", "''");
            sql = Sql.Format("select ID from [Product] where [Description] = '{0}' {!dad}", desc);

            if (sql != "")
            {
                var val = Sql.ExecuteGetFirstValue(sql);
                if (val == null)
                    return 0;
                else
                    return (int)val;
            }
            return 0;
        }
        #endregion

        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            // Runs the caller's SQL without preloads and returns the products as TSuperBase items
            // in the same order.
            List<TProduct> tempProds = GetList(SQL, null, false);
            List<TSuperBase> tempReturn = new List<TSuperBase>();
            foreach (TProduct item in tempProds)
            {
                tempReturn.Add(item);
            }
            return tempReturn;
        }

        /// <summary>
        /// Gets a list of Products from a query;
        /// </summary>
        private static List<TProduct> GetList(string sqlText, TDataEventContainer deh, bool preloadCategory)
        {
            return GetList(sqlText, deh, preloadCategory, false);
        }

        /// <summary>
        /// Gets a list of Products from a query;
        /// </summary>
        private static List<TProduct> GetList(string sqlText, TDataEventContainer deh, bool preloadCategory, bool preloadTradePriceList)
        {
            // Streams rows from GetListStart, building one product per row and filling the
            // preloads only when the query selected those columns. Currencies are cached in a
            // local list for the call, so products sharing a currency share one TCurrency
            // instance. GetListEnd runs in finally so the reader is released even if a row fails.
            List<TCurrency> currencies = new List<TCurrency>();
            TProduct items = new TProduct();
            List<TProduct> itemsList = new List<TProduct>();
            DbContainer dbc = new DbContainer();

            try
            {
                dbc = GetListStart(sqlText, null, null, false);
                if (dbc.dataReader != null)
                {
                    while (dbc.dataReader.Read())
                    {
                        items = new TProduct();
                        items.LoadData(dbc.dataReader, false);
                        if (preloadCategory)
                            items.LoadPreloadCategory(dbc.dataReader);
                        if (preloadTradePriceList)
                            items.LoadPreloadTradePrice(dbc.dataReader);
                        TCurrency tempCurr = currencies.Find(delegate (TCurrency o) { return o.ID == items._CurrencyID; });
                        if (tempCurr == null)
                        {
                            try
                            {
                                // A positive CurrencyID is loaded and cached. Zero or less uses
                                // the default currency, and so does a missing record; since a
                                // missing record is not added to the list, it is tried again for
                                // the next product with that ID.
                                if (items._CurrencyID > 0)
                                {
                                    TCurrency tempCurrency = new TCurrency(items._CurrencyID, eReadOptions.Any_USE_WITH_CARE);
                                    currencies.Add(tempCurrency);
                                    items._Currency = tempCurrency;
                                    items.Currency_CACHED = true;
                                }
                                else
                                {
                                    items._Currency = TCurrency.DefaultCurrency;
                                    items.Currency_CACHED = true;
                                }
                            }
                            catch (RecordNotFoundException)
                            {
                                items._Currency = TCurrency.DefaultCurrency;
                                items.Currency_CACHED = true;
                            }
                        }
                        else
                        {
                            items._Currency = tempCurr;
                            items.Currency_CACHED = true;
                        }
                        itemsList.Add(items);
                    }
                }
            }
            finally
            {
                GetListEnd(dbc);
            }
            return itemsList;
        }

        /// <summary>
        /// Gets a list of Products from a query;
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL, TSearch.ePreloadMode preloadMode)
        {
            List<TProduct> tempProds = GetList(SQL, null, preloadMode == TSearch.ePreloadMode.PRODUCT_Category);
            List<TSuperBase> tempReturn = new List<TSuperBase>();
            foreach (TProduct item in tempProds)
            {
                tempReturn.Add(item);
            }
            return tempReturn;
        }

        public override string DisplayName
        {
            get
            {
                // For example code ABC and description Widget give ABC - Widget; an empty code
                // gives just Widget.
                string name = "";
                if (!String.IsNullOrEmpty(ProductCode))
                {
                    name += ProductCode + " - ";
                }
                name += Description;
                return name;
            }
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Products are archived rather than removed when deleted.
            return eDeleteMethod.Archive;
        }

        public override void Delete()
        {
            base.Delete();
        }
        public override void Add()
        {
            // New products are created as drafts unless Add(false) is called.
            Add(true);
        }

        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft);
            // Defaults are assigned through the property setters after base.Add has run, so each
            // goes through the usual change checks.
            AutoUpdateLastCost = Settings.Products.Defaults.AutoUpdateLastCost;
            // With integration enabled and the first provider selected, all six nominal,
            // cost-centre and department defaults come from its settings. The second provider is
            // matched whatever the enabled flag, and sets only the two nominal codes. Any other
            // case takes the two nominal codes from the remaining settings group.
            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
            // this needs to be here and not in defaults because if Sage200 is turned on, these values are set automatically
            {
                SalesNominalCode = Settings.Accounts.Sage200.ProductSalesNominal;
                Sage200SalesCostCentre = Settings.Accounts.Sage200.ProductSalesNominalCC;
                Sage200SalesDept = Settings.Accounts.Sage200.ProductSalesNominalDept;
                PurchaseNominalCode = Settings.Accounts.Sage200.ProductPurchaseNominal;
                Sage200PurchaseCostCentre = Settings.Accounts.Sage200.ProductPurchaseNominalCC;
                Sage200PurchaseDept = Settings.Accounts.Sage200.ProductPurchaseNominalDept;
            }
            else if (Settings.Accounts.Provider == AccountsProvider.Xero)
            {
                //Sales and Purchase Nominal Codes
                SalesNominalCode = Settings.Accounts.Xero.ProductSalesNominal;
                PurchaseNominalCode = Settings.Accounts.Xero.ProductPurchaseNominal;
            }
            else//Sage 50
            {
                SalesNominalCode = Settings.Accounts.SageL50.ProductSalesNominal;
                PurchaseNominalCode = Settings.Accounts.SageL50.ProductPurchaseNominal;
            }
            //Product Type
            ProductType = Settings.Products.Defaults.DefaultProductType;
        }
        public override int CompareOnProperties(string compareOn)
        {
            // Looks up an existing product by exact Description or ProductCode and returns its ID.
            // It returns 0 when none matches or when compareOn is anything else.
            int productID = 0;
            if (compareOn.Equals("Description"))
                productID = GetIDForDescription(Description);
            else if (compareOn.Equals("ProductCode"))
                productID = GetIDForProductCode(ProductCode);
            return productID;
        }
        public override void UpdateFromImport<T>(T draftRecord)
        {
            // Ignored unless T is exactly TProduct. Values are copied through the setters, so
            // change checks and price recalculation run for each. BasePrice is set before
            // SellPrice, and with a calculated price the imported SellPrice is then replaced by
            // BasePrice plus Markup.
            if (typeof(T) != typeof(TProduct))
                return;
            TProduct product = (TProduct)(object)draftRecord;
            Description = product.Description;
            ProductCategory = product.ProductCategory;
            ProductCode = product.ProductCode;
            BasePrice = product.BasePrice;
            Currency = product.Currency;
            ProductType = product.ProductType;
            ManufacturersRef = product.ManufacturersRef;
            TaxCodeID = product.TaxCodeID;
            UnitOfSale = product.UnitOfSale;
            PurchaseNominalCode = product.PurchaseNominalCode;
            SellPrice = product.SellPrice;
            Notes = product.Notes;
        }

        /// <summary>
        /// Updates (or inserts in drafts mode).
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Writes the product's own columns when something changed or a draft is being saved,
            // then saves each related list that was loaded into its backing field. The related
            // lists are processed even when the product's own columns were not written.
            ArrayList data = new ArrayList();
            int tempVersionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                // An empty or null raw code gets a fresh GUID key and a non-empty code clears it,
                // so the key is recomputed on every write.
                if (string.IsNullOrEmpty(_ProductCode))
                {
                    _ProductCodeKey = Guid.NewGuid().ToString();
                }
                else
                {
                    _ProductCodeKey = null;
                }
                //Calculate with no rounding
                RecalculateSellPriceOrMarkup();

                #region Updating standard fields

                // Prices are recalculated just before this, so Markup and SellPrice are consistent
                // in the saved row.
                data.Add(new columnInfo("ProductCategoryID", _ProductCategoryID));
                data.Add(new columnInfo("CurrencyID", _CurrencyID));
                data.Add(new columnInfo("Description", _Description));

                // The stored quantities are written only for the QuoteDash flavour; in every other
                // flavour those columns are left to other code.
                if (Const.CurrentMajorFlavour == Core.eMajorFlavour.QuoteDash)
                {
                    data.Add(new columnInfo("PhysicalQuantity", _PhysicalQuantity));
                    data.Add(new columnInfo("AvailableQuantity", _AvailableQuantity));
                    data.Add(new columnInfo("DispatchedQuantity", _DispatchedQuantity));
                }

                data.Add(new columnInfo("PackageDescription", _PackageDescription));
                data.Add(new columnInfo("ProductCode", _ProductCode));

                //weight
                data.Add(new columnInfo("WeightValue", _WeightValue));
                // Enum values are written by name, matching the text comparison in
                // LoadDataSpecific.
                data.Add(new columnInfo("WeightUnit", _WeightUnit.ToString()));
                data.Add(new columnInfo("ProductType", _ProductType.ToString()));

                // The raw _UnitOfSale is written, which is still 0 on a new product that never had
                // it assigned, even though the property reads it as 1.
                data.Add(new columnInfo("UnitOfSale", _UnitOfSale));
                data.Add(new columnInfo("BasePrice", _BasePrice));
                data.Add(new columnInfo("Markup", _Markup));
                data.Add(new columnInfo("FixedSellingPrice", _FixedSellingPrice));
                data.Add(new columnInfo("SellPrice", _SellPrice));

                data.Add(new columnInfo("CommissionRate", _CommissionRate));

                data.Add(new columnInfo("TaxCodeID", _TaxCodeID));
                data.Add(new columnInfo("Barcode", _Barcode));
                data.Add(new columnInfo("QBListID", _QBListID));
                data.Add(new columnInfo("SalesNominalCode2", _SalesNominalCode));
                data.Add(new columnInfo("PurchaseNominalCode2", _PurchaseNominalCode));
                data.Add(new columnInfo("AccountsDepartment", _AccountsDepartment));
                data.Add(new columnInfo("ManufacturersRef", _ManufacturersRef));

                //Lastcost
                data.Add(new columnInfo("AutoUpdateLastCost", _AutoUpdateLastCost));
                // Last-cost columns are written only after a user edit since the last load, so
                // costs recorded by other processes are not overwritten by a stale copy.
                if (userEditedLastCost)
                {
                    data.Add(new columnInfo("LastCost", _LastCost));
                    data.Add(new columnInfo("LastCostCurrencyFormat", _LastCostCurrencyFormat));
                    data.Add(new columnInfo("LastCostCurrencyID", _LastCostCurrencyID));
                    data.Add(new columnInfo("LastCostExchangeRate", _LastCostExchangeRate));
                    data.Add(new columnInfo("LastCostPODate", _LastCostPODate));
                    data.Add(new columnInfo("LastCostPOID", _LastCostPOID));
                }

                //Sage 200 Stuff
                data.Add(new columnInfo("Sage200SalesCostCentre", _Sage200SalesCostCentre));
                data.Add(new columnInfo("Sage200SalesDept", _Sage200SalesDept));
                data.Add(new columnInfo("Sage200PurchaseCostCentre", _Sage200PurchaseCostCentre));
                data.Add(new columnInfo("Sage200PurchaseDept", _Sage200PurchaseDept));

                //New
                data.Add(new columnInfo("LastCostUnitOfPurchase", _LastCostUnitOfPurchase));
                data.Add(new columnInfo("ProductCodeKey", _ProductCodeKey));

                // DoUpdate returns the record ID and updates the version number through the ref
                // argument. ID is assigned before the child saves, so new children get the new
                // product ID.
                ID = DoUpdate(data, ref tempVersionNumber, isDraft);
                VersionNumber = tempVersionNumber;
                #endregion

            }

            #region Product_Location Link
            if (_BatchLocationLinks != null)
            {
                foreach (TBatchLocationLink item in _BatchLocationLinks)
                {
                    // Batch links that changed and are still live are added first if new (not as
                    // drafts), given this product's ID and updated. Saved links marked deleted in
                    // memory are deleted; a link that is both new and deleted in memory is neither
                    // saved nor deleted.
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            // Add it, not draft...
                            item.Add(false);
                        }
                        item.ProductID = this.ID;
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        // Delete
                        item.Delete();
                    }
                }
            }
            #endregion
            #region Product_Location Link (Product_Location Link for Simple location)
            if (_ProductLocationLinksIncludingDeleted != null)
            {
                foreach (TProductLocationLink item in _ProductLocationLinksIncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            // Add it, not draft...
                            item.Add(false);
                        }
                        // Product location links follow the same rules, but a key violation on
                        // update is swallowed, so a duplicate link is skipped instead of failing
                        // the save. Their ProductID is not reassigned here.
                        try
                        {
                            item.Update();
                        }
                        catch (GarroraKeyViolation)
                        {
                            //ignore the save as it was trying to save an unsaved duplicate link.
                        }
                    }
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        // Delete
                        item.Delete();
                    }
                }
            }
            #endregion
            #region Document commands
            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument item in _DocumentsIncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            // Add it, not draft...
                            item.Add(false);
                        }
                        // Each changed document gets this product as ForeignObject before its
                        // update, so new documents attach to the newly saved ID.
                        item.ForeignObject = this;
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        // Delete
                        item.Delete();
                    }
                }
            }
            #endregion
            #region Document no data commands
            // The no-data document list is saved with exactly the same rules as the full document
            // list.
            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument item in _DocumentsNoDataIncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            // Add it, not draft...
                            item.Add(false);
                        }
                        item.ForeignObject = this;
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        // Delete
                        item.Delete();
                    }
                }
            }
            #endregion
            #region Product_Supplier Link
            if (_ProductSuppliersIncludingDeleted != null)
            {
                foreach (TProductSupplier item in _ProductSuppliersIncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            // Add it, not draft...
                            item.Add(false);
                        }
                        // Suppliers receive this product's ID and, like product location links, a
                        // key violation on update is swallowed.
                        item.ProductID = this.ID;
                        try
                        {
                            item.Update();
                        }
                        catch (GarroraKeyViolation)
                        {
                            //ignore the save as it was trying to save an unsaved duplicate link.
                        }

                    }
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        // Delete
                        item.Delete();
                    }
                }
            }
            #endregion
            #region Product_Classfication Link
            if (_ClassificationContainer != null)
            {
                // Both the classification list and the list including defaults go to
                // TClassificationLink.SaveMethod, and only when the container has been created.
                TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
            }
            #endregion
            #region ContactSync Link

            if (ContactSyncsIncludingDeleted != null)
            {
                    foreach (TContactSync item in ContactSyncsIncludingDeleted)
                    {
                        // Every contact sync entry is marked changed and updated on each save.
                        // Reading ContactSyncsIncludingDeleted here loads them if they were not
                        // loaded yet.
                        item.SomethingChanged = true;
                        item.Update();
                    }
            }
            #endregion
        }

        /// <summary>
        /// Returns if the object or any of it's children has changed (deeply)
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                bool isChanged = false;
                // True when the product itself changed. Otherwise it is true when any loaded batch
                // link, product location link, document, supplier or classification link reports a
                // deep change. Scanning stops at the first hit, and lists that were never loaded
                // are not loaded by this check.
                if (SomethingChanged)
                { isChanged = true; }
                else
                {
                    #region ProductLocationLink
                    if (!isChanged)
                    {
                        if (_BatchLocationLinks != null)
                        {
                            foreach (TBatchLocationLink plL in _BatchLocationLinks)
                            {
                                if (plL.SomethingChangedDeep)
                                {
                                    isChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                    #region ProductLocationLink (False Product Location)
                    if (!isChanged)
                    {
                        if (_ProductLocationLinksIncludingDeleted != null)
                        {
                            foreach (TProductLocationLink plL in _ProductLocationLinksIncludingDeleted)
                            {
                                if (plL.SomethingChangedDeep)
                                {
                                    isChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                    #region Document commands
                    if (!isChanged)
                    {
                        if (_DocumentsIncludingDeleted != null)
                        {
                            foreach (TDocument item in _DocumentsIncludingDeleted)
                            {
                                if (item.SomethingChangedDeep)
                                {
                                    isChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                    #region ProductSupplier
                    if (!isChanged)
                    {
                        if (_ProductSuppliersIncludingDeleted != null)
                        {
                            foreach (TProductSupplier psups in _ProductSuppliersIncludingDeleted)
                            {
                                if (psups.SomethingChangedDeep)
                                {
                                    isChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                    #region TClassificationLink

                    if (!isChanged)
                    {
                        if (_ClassificationContainer != null)
                        {
                            foreach (TClassificationLink item in ClassificationContainer.Classifications)
                            {
                                if (item.SomethingChangedDeep)
                                {
                                    isChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                    #region TClassificationLink (DEFAULTS)
                    if (!isChanged)
                    {
                        if (_ClassificationContainer != null)
                        {
                            foreach (TClassificationLink item in ClassificationContainer.ClassificationsIncludingDefaults)
                            {

                                if (item.SomethingChangedDeep)
                                {
                                    isChanged = true;
                                    break;
                                }

                            }
                        }
                    }
                    #endregion
                }

                return isChanged;
            }
        }

        // split out more so can pass other methods user fields.
        #region load data
        protected void LoadPreloadCategory(DbDataReader dr)
        {
            // Requires the PRELOAD_CategoryDescription column, which only the category-preloading
            // queries select.
            _ProductCategoryDescription = AssignValue(_ProductCategoryDescription, dr["PRELOAD_CategoryDescription"]);
        }
        protected void LoadPreloadTradePrice(DbDataReader dr)
        {
            // Requires the six PRELOAD_TradePrice_ columns that GetListForTradePriceList selects.
            PRELOAD_TradePrice_DescriptionID = AssignValue(PRELOAD_TradePrice_DescriptionID, dr["PRELOAD_TradePrice_DescriptionID"]);
            PRELOAD_TradePrice_FixedSellingPrice = AssignValue(PRELOAD_TradePrice_FixedSellingPrice, dr["PRELOAD_TradePrice_FixedSellingPrice"]);
            PRELOAD_TradePrice_UseBasePrice = AssignValue(PRELOAD_TradePrice_UseBasePrice, dr["PRELOAD_TradePrice_UseBasePrice"]);
            PRELOAD_TradePrice_SellPrice = AssignValue(PRELOAD_TradePrice_SellPrice, dr["PRELOAD_TradePrice_SellPrice"]);
            PRELOAD_TradePrice_Markup = AssignValue(PRELOAD_TradePrice_Markup, dr["PRELOAD_TradePrice_Markup"]);
            PRELOAD_TradePrice_CurrencyID = AssignValue(PRELOAD_TradePrice_CurrencyID, dr["PRELOAD_TradePrice_CurrencyID"]);
        }
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Reads each persisted column through AssignValue, passing the current field value
            // alongside the column value. A missing column raises IndexOutOfRangeException, which
            // is reported through MissingColumnError for this table.
            try
            {
                _PackageDescription = AssignValue(_PackageDescription, dr["PackageDescription"]);
                _ProductCategoryID = AssignValue(_ProductCategoryID, dr["ProductCategoryID"]);
                _CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);

                _Description = AssignValue(_Description, dr["Description"]);
                _PhysicalQuantity = AssignValue(_PhysicalQuantity, dr["PhysicalQuantity"]);
                _AvailableQuantity = AssignValue(_AvailableQuantity, dr["AvailableQuantity"]);
                _DispatchedQuantity = AssignValue(_DispatchedQuantity, dr["DispatchedQuantity"]);
                _UnitOfSale = AssignValue(_UnitOfSale, dr["UnitOfSale"]);
                // A stored unit of sale of zero or less is corrected to 1 as it is loaded.
                if (_UnitOfSale <= 0)
                    _UnitOfSale = 1;
                _BasePrice = AssignValue(_BasePrice, dr["BasePrice"]);
                _Markup = AssignValue(_Markup, dr["Markup"]);
                _FixedSellingPrice = AssignValue(_FixedSellingPrice, dr["FixedSellingPrice"]);
                _SellPrice = AssignValue(_SellPrice, dr["SellPrice"]);

                _CommissionRate = AssignValue(_CommissionRate, dr["CommissionRate"]);

                _ProductCode = AssignValue(_ProductCode, dr["ProductCode"]);
                _TaxCodeID = AssignValue(_TaxCodeID, dr["TaxCodeID"]);

                _WeightValue = AssignValue(_WeightValue, dr["WeightValue"]);
                // Weight unit and product type are reset to kg and NonStock before parsing, so
                // unrecognised or empty stored text falls back to those values.
                _WeightUnit = eProductWeightUnit.kg;
                _ProductType = eProductType.NonStock;
                string temp = "";

                temp = AssignValue(temp, dr["WeightUnit"]);

                // Each stored name is compared with the enum member name exactly and
                // case-sensitively, so "KG" would load as the kg fallback rather than a match.
                if (temp == eProductWeightUnit.g.ToString())
                {
                    _WeightUnit = eProductWeightUnit.g;
                }
                else if (temp == eProductWeightUnit.kg.ToString())
                {
                    _WeightUnit = eProductWeightUnit.kg;
                }
                else if (temp == eProductWeightUnit.tonne.ToString())
                {
                    _WeightUnit = eProductWeightUnit.tonne;
                }
                else if (temp == eProductWeightUnit.oz.ToString())
                {
                    _WeightUnit = eProductWeightUnit.oz;
                }
                else if (temp == eProductWeightUnit.lb.ToString())
                {
                    _WeightUnit = eProductWeightUnit.lb;
                }
                else if (temp == eProductWeightUnit.ton.ToString())
                {
                    _WeightUnit = eProductWeightUnit.ton;
                }

                temp = "";

                temp = AssignValue(temp, dr["ProductType"]);


                // ProductType text is matched the same way; any stored text other than the four
                // member names loads as NonStock.
                if (temp == eProductType.NonStock.ToString())
                {
                    _ProductType = eProductType.NonStock;
                }
                else if (temp == eProductType.Stock.ToString())
                {
                    _ProductType = eProductType.Stock;
                }
                else if (temp == eProductType.Service.ToString())
                {
                    _ProductType = eProductType.Service;
                }
                else if (temp == eProductType.FGas.ToString())
                {
                    _ProductType = eProductType.FGas;
                }

                _Barcode = AssignValue(_Barcode, dr["Barcode"]);
                _QBListID = AssignValue(_QBListID, dr["QBListID"]);

                _SalesNominalCode = AssignValue(_SalesNominalCode, dr["SalesNominalCode2"]);
                _PurchaseNominalCode = AssignValue(_PurchaseNominalCode, dr["PurchaseNominalCode2"]);

                _AccountsDepartment = AssignValue(_AccountsDepartment, dr["AccountsDepartment"]);
                _ManufacturersRef = AssignValue(_ManufacturersRef, dr["ManufacturersRef"]);

                // The last-cost fields are loaded here, and userEditedLastCost is reset
                // afterwards, so a later save skips the last-cost columns unless one of them is
                // edited again.
                _LastCostCurrencyID = AssignValue(_LastCostCurrencyID, dr["LastCostCurrencyID"]);
                _LastCost = AssignValue(_LastCost, dr["LastCost"]);
                _LastCostCurrencyFormat = AssignValue(_LastCostCurrencyFormat, dr["LastCostCurrencyFormat"]);
                _LastCostExchangeRate = AssignValue(_LastCostExchangeRate, dr["LastCostExchangeRate"]);
                _LastCostPOID = AssignValue(_LastCostPOID, dr["LastCostPOID"]);
                _LastCostPODate = AssignValue(_LastCostPODate, dr["LastCostPODate"]);
                _AutoUpdateLastCost = AssignValue(_AutoUpdateLastCost, dr["AutoUpdateLastCost"]);

                //Sage 200 stuff
                _Sage200SalesCostCentre = AssignValue(_Sage200SalesCostCentre, dr["Sage200SalesCostCentre"]);
                _Sage200SalesDept = AssignValue(_Sage200SalesDept, dr["Sage200SalesDept"]);
                _Sage200PurchaseCostCentre = AssignValue(_Sage200PurchaseCostCentre, dr["Sage200PurchaseCostCentre"]);
                _Sage200PurchaseDept = AssignValue(_Sage200PurchaseDept, dr["Sage200PurchaseDept"]);

                //New
                _LastCostUnitOfPurchase = AssignValue(_LastCostUnitOfPurchase, dr["LastCostUnitOfPurchase"]);
                _ProductCodeKey = AssignValue(_ProductCodeKey, dr["ProductCodeKey"]);

                //reset this to false so as to prevent over writing the user user last cost
                userEditedLastCost = false;
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
        #endregion

        #region Searchable_Method
        /// <summary>
        /// SearchTitle, SearchDateCreated and SearchRef give generic search the description, the
        /// date added and the product code.
        /// </summary>
        public string SearchTitle
        {
            get
            {
                return Description;
            }
        }
        public DateTime? SearchDateCreated
        {
            get
            {
                return DateAdded;
            }
        }
        public string SearchRef
        {
            get
            {
                return this.ProductCode;
            }
        }
        #endregion

        /// <summary>
        /// Bulk stock maintenance routines for all products
        /// </summary>
        public static class StaticHelpers
        {
            /// <summary>
            /// Moves the available stock of every active product into the given location.
            /// </summary>
            public static void MoveAllStock(int toLocationID)
            {
                // Available quantities are recalculated first so the moved amounts are current.
                // The target location is then read as an active record before any batch is
                // touched.
                FixAvailQty_ALL_PRODUCTS();
                TProductLocation toLocation = new TProductLocation(toLocationID, eReadOptions.Active);
                // Only live products are visited, because GetList returns every row including
                // drafts, deleted and archived ones.
                foreach (TProduct product in TProduct.GetList().FindAll(o => !o.Archived && !o.Deleted && !o.IsDraft))
                {
                    foreach (TBatchLocationLink batch in product.Batches.FindAll(z => z.ProductLocationID != toLocationID))
                    {
                        // Each batch outside the target location with stock available is adjusted
                        // to zero, and a new batch with the same quantity, batch ref, BIN ref and
                        // serial number is created at the target, dated now. For example, 6
                        // available at location 2 moved to location 5 leave 0 at 2 and a new batch
                        // of 6 at 5.
                        if (batch.AvailableQuantity > 0 && batch.Product != null && !batch.Product.IsDraft && !batch.Product.Deleted && !batch.Product.Archived)
                        {
                            decimal quantity = batch.AvailableQuantity;
                            batch.UseLockingForThisObject = false;
                            TBatchLocationLink.AdjustStockLevel(batch.ID, 0, "Stock moved to " + toLocation.Description + " (shell move all)");
                            // "?" is used as the source description when the source location
                            // record cannot be found.
                            string fromDescription = "?";
                            try
                            {
                                TProductLocation fromLocation = new TProductLocation(batch.ProductLocationID, eReadOptions.Any_USE_WITH_CARE);
                                fromDescription = fromLocation.Description;
                            }
                            catch (RecordNotFoundException)
                            {
                            }
                            TBatchLocationLink.CreateBatch(batch.ProductID, toLocationID, quantity, batch.BatchRef, DateTime.Now, batch.BINRef, "Stock moved from " + fromDescription + " (shell move all)", batch.SerialNo);
                        }
                    }
                }
            }

            /// <summary>
            /// Recalculates the available quantity of each batch of the product from its stock allocations.
            /// </summary>
            public static void FixAvailQty_For_Product(TProduct p)
            {
                // Available stock is minus the sum of the batch's allocation quantities, so
                // allocations of -10 and 3 give 7. Only batches whose stored figure differs are
                // updated, and they are updated without locking.
                bool changed = false;
                foreach (TBatchLocationLink batch in p.BatchLocationLinks)
                {
                    decimal available = 0;
                    foreach (TStockAllocation sa in batch.StockAllocations)
                    {
                        available -= sa.Quantity;
                    }
                    if (available != batch.AvailableQuantity)
                    {
                        batch.UseLockingForThisObject = false;
                        batch.AvailableQuantity = available;
                        batch.Update();
                        changed = true;
                    }
                }
                // When no batch changed, ProductStockLevelDirtywrite is called for the product
                // instead.
                if (!changed)
                {
                    TBatchLocationLink.ProductStockLevelDirtywrite(p.ID);
                }
            }

            /// <summary>
            /// Recalculates the available quantities of all stock products.
            /// </summary>
            public static void FixAvailQty_ALL_PRODUCTS()
            {
                // Applies the per-product recalculation to every stock product, including drafts,
                // deleted and archived ones, because GetList returns all rows.
                foreach (TProduct product in TProduct.GetList().FindAll(o => o.ProductType == eProductType.Stock))
                {
                    FixAvailQty_For_Product(product);
                }
            }

            /// <summary>
            /// Allocates all available stock away (as an adjustment), optionally for one product and/or one location.
            /// </summary>
            public static void RemoveAvailableStock_ALL_PRODUCTS(int? productID, int? locationID)
            {
                // Fixes available quantities first, then works on one product (when given and
                // found) or on every stock product, optionally restricted to one location.
                FixAvailQty_ALL_PRODUCTS();
                List<TProduct> products = new List<TProduct>();
                if (productID != null)
                {
                    try
                    {
                        products.Add(new TProduct(productID.Value, eReadOptions.Any_USE_WITH_CARE));
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                }
                else
                {
                    products = TProduct.GetList().FindAll(o => o.ProductType == eProductType.Stock);
                }
                foreach (TProduct product in products)
                {
                    foreach (TBatchLocationLink batch in product.BatchLocationLinksIncludingMissingLocations)
                    {
                        if (locationID == null || batch.ProductLocationID == locationID.Value)
                        {
                            if (batch.AvailableQuantity > 0)
                            {
                                // Each batch with stock available gets an adjustment allocation
                                // for its full available quantity, which matches FixAvailQty
                                // counting positive allocations as reductions. Its allocation
                                // cache flag is cleared and its available quantity set to 0, so 4
                                // available becomes an allocation of 4 and 0 available.
                                TStockAllocation adjustment = new TStockAllocation();
                                adjustment.Add();
                                adjustment.Reason = "Stock adjustment (make avail=0)";
                                adjustment.BatchLocationLinkID = batch.ID;
                                adjustment.Quantity = batch.AvailableQuantity;
                                adjustment.Adjustment = true;
                                adjustment.Update();
                                batch.UseLockingForThisObject = false;
                                batch.StockAllocations_CACHED = false;
                                batch.AvailableQuantity -= batch.AvailableQuantity;
                                batch.Update();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Dispatches all allocated stock on jobs, sales orders and invoices, optionally for one product and/or one location.
            /// </summary>
            public static void DispatchAll_ALL_PRODUCTS(int? productID, int? locationID)
            {
                // Fixes available quantities, then walks every job, sales order and invoice. An
                // item is skipped unless its allocation controls stock for a Stock product,
                // matches productID when one is given, and still has allocated quantity not yet
                // dispatched.
                FixAvailQty_ALL_PRODUCTS();
                List<TJob> jobs = TJob.GetList();
                List<TSalesOrder> salesOrders = TSalesOrder.GetList();
                List<TInvoice> invoices = TInvoice.GetList();

                foreach (TJob job in jobs)
                {
                    job.UseLockingForThisObject = false;
                    bool changed = false;
                    foreach (TJobItem item in job.Materials)
                    {
                        if (item.ProductAllocation == null || !item.ProductAllocation.ControlsStock || item.ProductAllocation.Product == null || item.ProductAllocation.Product.ProductType != eProductType.Stock)
                            continue;
                        if (productID != null && productID.Value != item.ProductAllocation.ProductID)
                            continue;
                        if (item.DispatchedStockQty >= item.AllocatedQuantity)
                            continue;
                        if (locationID != null)
                        {
                            // With a location, only that location's batch rows are raised to their
                            // full quantity. Without one, the item's dispatched quantity is set to
                            // its allocated quantity, so allocated 5 and dispatched 2 become
                            // dispatched 5.
                            foreach (Garrora.Stock.BatchDispatchedQty batch in item.BatchSummary.FindAll(o => o.BatchLocationLink.ProductLocationID == locationID.Value))
                            {
                                if (batch.DispatchedQty < batch.Qty)
                                {
                                    batch.DispatchedQty = batch.Qty;
                                    changed = true;
                                    // The parent is put into Edit state before its first change,
                                    // and it is updated only when something changed.
                                    if (job.State != eState.Edit)
                                        job.State = eState.Edit;
                                }
                            }
                        }
                        else
                        {
                            changed = true;
                            if (job.State != eState.Edit)
                                job.State = eState.Edit;
                            item.DispatchedStockQty = item.AllocatedQuantity;
                        }
                    }
                    if (changed)
                        job.Update();
                }

                // Sales orders repeat the job logic item by item, with locking turned off for each
                // order.
                foreach (TSalesOrder salesOrder in salesOrders)
                {
                    salesOrder.UseLockingForThisObject = false;
                    bool changed = false;
                    foreach (TSalesOrderItem item in salesOrder.Items)
                    {
                        if (item.ProductAllocation == null || !item.ProductAllocation.ControlsStock || item.ProductAllocation.Product == null || item.ProductAllocation.Product.ProductType != eProductType.Stock)
                            continue;
                        if (productID != null && productID.Value != item.ProductAllocation.ProductID)
                            continue;
                        if (item.DispatchedStockQty >= item.AllocatedQuantity)
                            continue;
                        if (locationID != null)
                        {
                            foreach (Garrora.Stock.BatchDispatchedQty batch in item.BatchSummary.FindAll(o => o.BatchLocationLink.ProductLocationID == locationID.Value))
                            {
                                if (batch.DispatchedQty < batch.Qty)
                                {
                                    batch.DispatchedQty = batch.Qty;
                                    changed = true;
                                    if (salesOrder.State != eState.Edit)
                                        salesOrder.State = eState.Edit;
                                }
                            }
                        }
                        else
                        {
                            changed = true;
                            if (salesOrder.State != eState.Edit)
                                salesOrder.State = eState.Edit;
                            item.DispatchedStockQty = item.AllocatedQuantity;
                        }
                    }
                    if (changed)
                        salesOrder.Update();
                }

                // Invoices repeat the same logic, again updating only the invoices that changed.
                foreach (TInvoice invoice in invoices)
                {
                    invoice.UseLockingForThisObject = false;
                    bool changed = false;
                    foreach (TInvoiceItem item in invoice.Items)
                    {
                        if (item.ProductAllocation == null || !item.ProductAllocation.ControlsStock || item.ProductAllocation.Product == null || item.ProductAllocation.Product.ProductType != eProductType.Stock)
                            continue;
                        if (productID != null && productID.Value != item.ProductAllocation.ProductID)
                            continue;
                        if (item.DispatchedStockQty >= item.AllocatedQuantity)
                            continue;
                        if (locationID != null)
                        {
                            foreach (Garrora.Stock.BatchDispatchedQty batch in item.BatchSummary.FindAll(o => o.BatchLocationLink.ProductLocationID == locationID.Value))
                            {
                                if (batch.DispatchedQty < batch.Qty)
                                {
                                    batch.DispatchedQty = batch.Qty;
                                    changed = true;
                                    if (invoice.State != eState.Edit)
                                        invoice.State = eState.Edit;
                                }
                            }
                        }
                        else
                        {
                            changed = true;
                            if (invoice.State != eState.Edit)
                                invoice.State = eState.Edit;
                            item.DispatchedStockQty = item.AllocatedQuantity;
                        }
                    }
                    if (changed)
                        invoice.Update();
                }
            }
        }
    }
}
