/*
 * Models a stock location row that can point at an address or a vehicle through ForeignTable and
 * ForeignID, and reports per-product stock held there. Static methods build SQL and pass it to the
 * private GetList(sqlText, productID), which loads each row through LoadData and sorts the results
 * by Description. Related objects (vehicle, address, links, product, batch links) load lazily on
 * first read. Each is guarded by a public _CACHED flag that the ForeignID and LocationType setters
 * clear to force a reload. Quantity, value and reorder properties depend on ProductID being set
 * first. UpdateSpecific saves a custom address, then the location columns, then its links.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization;
using System.Linq;
using Garrora.Utilities;
using Core.Exceptions;

namespace Garrora.Data
{
	/// <summary>
	/// Persisted through TBase: deleting archives the record, history is not kept and locking is
	/// switched off in the constructor.
	/// </summary>
	[DataContract]
	public class TProductLocation : TBase
	{
	    #region Static Stuff

	    /// <summary>
	    /// Both values are looked up once from TConst.ObjectMetadata when the type initialises;
	    /// they feed this class's SQL and the TBase name overrides.
	    /// </summary>
	    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductLocation)].DatabaseTable;
	    public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductLocation)].FriendlyName;

	    /// <summary>
	    /// Returns the ID of the row whose Description equals desc, or 0 when ExecuteGetFirstValue
	    /// yields null or Sql.Format yields an empty string, so 0 is the not-found result.
	    /// </summary>
	    public static int GetIDForDescription(string desc)
	    {
	        var SQLText = "";
	        SQLText = Sql.Format("select ID from [ProductLocation] where [Description] = '{0}' {!dad}", desc);
	        if (SQLText != "")
	        {
	            var temp = Sql.ExecuteGetFirstValue(SQLText);
	            if (temp == null)
	                return 0;
	            return temp.Value;
	        }

	        return 0;
	    }

	    /// <summary>
	    /// Returns each location with at least one batch link for the product; DISTINCT collapses a
	    /// location with several batch links to one row, and productID is stamped into every result
	    /// so the per-product properties work.
	    /// </summary>
	    public static List<TProductLocation> GetList(int productID)
	    {
	        return GetList(Sql.Format("select DISTINCT ProductLocation.* from ProductLocation INNER JOIN BatchLocationLink " +
	                                  "ON BatchLocationLink.ProductLocationID = ProductLocation.ID " +
	                                  "WHERE BatchLocationLink.ProductID = {0} {!deleted} {!draft} ",
	                true, DatabaseTableName, productID), productID);
	    }

	    /// <summary>
	    /// Matches rows whose ForeignTable and ForeignID are in the given set; the table name has
	    /// quotes doubled so it stays a single SQL literal. IDs [4, 9] produce IN (4, 9), while an
	    /// empty list gets -1 added, producing IN (-1) and leaving -1 in the caller's list.
	    /// </summary>
	    public static List<TProductLocation> GetListForeignTable(string foreignTable, List<int> foreignIDs)
	    {
	        if (foreignIDs.Count == 0)
	            foreignIDs.Add(-1);
	        var sb = new StringBuilder();
	        foreach (var i in foreignIDs)
	            sb.Append(sb.Length == 0 ? i.ToString() : ", " + i);
	        var safeForeignTable = (foreignTable ?? "").Replace("'", "''");
	        return GetList(Sql.Format("select * from ProductLocation where [ForeignTable]='" + safeForeignTable + "' AND [ForeignID] IN (" + sb + ") "));
	    }

	    /// <summary>
	    /// Every location row, returned sorted by Description with ProductID left null.
	    /// </summary>
	    public static List<TProductLocation> GetList()
	    {
	        return GetList(Sql.Format("select * from ProductLocation where 1=1 {!dad} "));
	    }

	    /// <summary>
	    /// The left joins keep locations with no links, and a location with several link rows comes
	    /// back once per row.
	    /// </summary>
	    public static List<TProductLocation> GetListByLocationID()
	    {
	        return GetList(Sql.Format("select * from ProductLocation left join productlocationLink on (productlocationlink.productlocationid =  productlocation.id) left join product on (productlocationlink.productid = product.id)"));
	    }

	    /// <summary>
	    /// Finds the contact's vehicles, then the locations whose foreign row is one of those
	    /// vehicles, and returns just their IDs; with no vehicles it returns an empty list without
	    /// querying locations.
	    /// </summary>
	    public static List<int> GetVanLocationIDs(int contactid)
	    {
	        var vehicles = TVehicle.GetList(Sql.Format("SELECT * FROM {0} WHERE ContactID = {1} {!dad}", TVehicle.DatabaseTableName, contactid.ToString()));
	        var vehicleids = new List<int>();
	        foreach (var vehicle in vehicles)
	        {
	            vehicleids.Add(vehicle.ID);
	        }

	        if (vehicleids.Count > 0)
	        {
	            return GetListForeignTable(TVehicle.DatabaseTableName, vehicleids).ConvertAll(o => o.ID);
	        }
	        else
	        {
	            return new List<int>();
	        }
	    }

	    /// <summary>
	    /// A productID of 0 leaves ProductID null on each result.
	    /// </summary>
	    private static List<TProductLocation> GetList(string sqlText)
	    {
	        return GetList(sqlText, 0);
	    }

	    /// <summary>
	    /// Reads every row into a new instance; a null reader from GetListStart yields an empty
	    /// list, and the result is sorted by Description, whose getter turns null into "" so
	    /// CompareTo cannot fail on a null description.
	    /// </summary>
	    private static List<TProductLocation> GetList(string sqlText, int productID)
	    {
	        var TClassType = new TProductLocation();
	        var list = new List<TProductLocation>();

	        var params1 = new TSuperBase.DbContainer();
	        // readCount stays -1, so the limit check in the loop never breaks and all rows are
	        // read.
	        var readCount = -1;

	        try
	        {
	            params1 = GetListStart(sqlText);
	            if (params1.dataReader == null) return list;
	            var count = 0;
	            while (params1.dataReader.Read())
	            {
	                count++;
	                TClassType = new TProductLocation();
	                TClassType.LoadData(params1.dataReader);
	                // Only positive IDs are stamped; with 0 ProductID stays null and Product,
	                // Batches and the quantity properties return null.
	                if (productID > 0) TClassType.ProductID = productID;
	                list.Add(TClassType);
	                if (readCount >= 0 && count >= readCount) break;
	            }

	            // always sort the client
	            list.Sort(delegate(TProductLocation a, TProductLocation b) { return (a.Description.CompareTo(b.Description)); });
	        }
	        finally
	        {
	            // Runs in finally so whatever GetListStart opened is released even if LoadData
	            // throws; params1 starts as a new DbContainer so this call still has an argument
	            // if GetListStart fails.
	            GetListEnd(params1);
	        }

	        return list;
	    }

	    /// <summary>
	    /// Creates the default location: Add is called on the blank object, Description is set,
	    /// then Update persists it.
	    /// </summary>
	    public static void InsertDefaults()
	    {
	        var tProductLocation = new TProductLocation();
	        tProductLocation.Add();
	        tProductLocation.Description = "Main Stores";
	        tProductLocation.Update();
	    }

	    #endregion

	    private string _ForeignTable;
	    private int _ForeignID;
	    private eProductLocationType _LocationType;
	    private decimal _StockTakeAvailableQty;
	    private decimal? _StockTakePhysicalQty;
	    /// <summary>
	    /// Each lazily loaded member pairs a private field with a public GarroraCacheFlag bool;
	    /// while the flag is false, the getter reloads the field on its next read.
	    /// </summary>
	    private TVehicle _Vehicle;
	    [GarroraCacheFlag]
	    public bool Vehicle_CACHED;
	    private TAddress _Address;
	    [GarroraCacheFlag]
	    public bool Address_CACHED;
	    /// <summary>
	    /// Includes links flagged InMemoryDeleted, so UpdateSpecific can delete them from the
	    /// database.
	    /// </summary>
	    private List<TProductLocationLink> _ProductLocationLinksIncludingDeleted;
	    [GarroraCacheFlag]
	    public bool ProductLocationLinksIncludingDeleted_CACHED;
	    private TProductLocationLink _ProductLocationLink_ForProductContext;
	    [GarroraCacheFlag]
	    public bool ProductLocationLink_ForProductContext_CACHED;
	    private TProduct _Product;
	    [GarroraCacheFlag]
	    public bool Product_CACHED;
	    private int _ParentID;
	    private string _Description;
	    private List<TBatchLocationLink> _Batches;
	    [GarroraCacheFlag]
	    public bool Batches_CACHED;
	    /// <summary>
	    /// Kept apart from _Batches because these links carry stock allocations patched in, either
	    /// by PatchInStockStuff or by the lazy getter.
	    /// </summary>
	    private List<TBatchLocationLink> _Batches_PreloadedSAs;
	    [GarroraCacheFlag]
	    public bool Batches_PreloadedSAs_CACHED;

	    protected override string GetObjectFriendlyName => FriendlyName;
	    protected override string GetDatabaseTableName => DatabaseTableName;

	    // Calculated
	    public bool IsDefaultLocation => Settings.Products.Defaults.ProductLocationID == ID;

	    /// <summary>
	    /// Negative counts are clamped, so setting -3 stores 0.
	    /// </summary>
	    public decimal StockTakeAvailableQty
	    {
	        get => _StockTakeAvailableQty;
	        set
	        {
	            if (value < 0)
	                value = 0;
	            _StockTakeAvailableQty = value;
	        }
	    }

	    /// <summary>
	    /// The stored value is at least 0 and at least PhysicalProductQty minus
	    /// AvailableProductQty, with a missing quantity counted as 0. With physical 10 and
	    /// available 7 the floor is 3, so setting 1 stores 3. A null value fails both comparisons
	    /// and is stored as null. Reading the quantities here can load batch links.
	    /// </summary>
	    public decimal? StockTakePhysicalQty
	    {
	        get => _StockTakePhysicalQty;
	        set
	        {
	            if (value < 0)
	                value = 0;

	            decimal productQty = 0;
	            if (PhysicalProductQty != null)
	                productQty = PhysicalProductQty.Value;
	            decimal availableQty = 0;
	            if (AvailableProductQty != null)
	                availableQty = AvailableProductQty.Value;

	            var phyAv = productQty - availableQty;

	            if (value < phyAv)
	                value = phyAv;

	            _StockTakePhysicalQty = value;
	        }
	    }

	    /// <summary>
	    /// Counted quantity minus current physical quantity: counted 8 against physical 10 gives
	    /// -2. Returns null if either side is missing.
	    /// </summary>
	    public decimal? StockTakeDifferncePhysical
	    {
	        get
	        {
	            if (StockTakePhysicalQty == null)
	                return null;
	            var v = StockTakePhysicalQty.Value;
	            if (PhysicalProductQty == null)
	                return null;
	            return v - PhysicalProductQty.Value;
	        }
	    }

	    /// <summary>
	    /// These comparisons follow ForeignTable, which the LocationType setter keeps in step with
	    /// the chosen type.
	    /// </summary>
	    public bool IsVehicle => ForeignTable == TVehicle.DatabaseTableName;
	    public bool IsAddress => ForeignTable == TAddress.DatabaseTableName;

	    /// <summary>
	    /// Loads only when ForeignTable is the vehicle table and ForeignID is positive, passing
	    /// eReadOptions.Archived. A RecordNotFoundException is swallowed and the null result is
	    /// cached, so it is not queried again until the flag is cleared.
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
	                    if (IsVehicle && ForeignID > 0)
	                    {
	                        _Vehicle = new TVehicle(ForeignID, eReadOptions.Archived);
	                    }
	                }
	                catch (RecordNotFoundException)
	                {
	                }

	                Vehicle_CACHED = true;
	            }

	            return _Vehicle;
	        }
	    }

	    /// <summary>
	    /// Same pattern as Vehicle, but the loaded address also gets this location as its
	    /// ParentObject.
	    /// </summary>
	    public TAddress Address
	    {
	        get
	        {
	            if (!Address_CACHED)
	            {
	                try
	                {
	                    _Address = null;
	                    if (IsAddress && ForeignID > 0)
	                    {
	                        _Address = new TAddress(ForeignID, eReadOptions.Archived);
	                        _Address.ParentObject = this;
	                    }
	                }
	                catch (RecordNotFoundException)
	                {
	                }

	                Address_CACHED = true;
	            }

	            return _Address;
	        }
	    }

	    /// <summary>
	    /// Loaded once for this location ID with this object passed along. The list keeps the same
	    /// instances, so in-memory edits and delete marks survive until UpdateSpecific.
	    /// </summary>
	    public List<TProductLocationLink> ProductLocationLinksIncludingDeleted
	    {
	        get
	        {
	            if (!ProductLocationLinksIncludingDeleted_CACHED)
	            {
	                _ProductLocationLinksIncludingDeleted = TProductLocationLink.GetListForLocation(ID, this);
	                ProductLocationLinksIncludingDeleted_CACHED = true;
	            }

	            return _ProductLocationLinksIncludingDeleted;
	        }
	    }

	    /// <summary>
	    /// Picks the first link for this location and ProductID; a null or non-positive ProductID
	    /// caches null without querying.
	    /// </summary>
	    public TProductLocationLink ProductLocationLink_ForProductContext
	    {
	        get
	        {
	            if (!ProductLocationLink_ForProductContext_CACHED)
	            {
	                _ProductLocationLink_ForProductContext = null;
	                if (ProductID > 0)
	                {
	                    var links = TProductLocationLink.GetListForLocationAndProduct(ID, ProductID.Value, this);
	                    if (links.Count > 0)
	                        _ProductLocationLink_ForProductContext = links[0];
	                }

	                ProductLocationLink_ForProductContext_CACHED = true;
	            }

	            return _ProductLocationLink_ForProductContext;
	        }
	    }

	    /// <summary>
	    /// Filters the cached list on each read, so links marked InMemoryDeleted drop out without a
	    /// reload.
	    /// </summary>
	    public List<TProductLocationLink> ProductLocationLinks => ProductLocationLinksIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);

	    /// <summary>
	    /// Returns an empty string rather than null when no product is resolved.
	    /// </summary>
	    [GarroraReportOptions(true, true, "Product Code")]
	    public string ProductCode
	    {
	        get
	        {
	            if (Product == null)
	                return "";
	            return Product.ProductCode;
	        }
	    }

	    /// <summary>
	    /// Not read from the database; GetList(productID) or a caller sets it. Changing it does not
	    /// clear Product_CACHED, Batches_CACHED or the link caches, so set it before reading the
	    /// dependent properties.
	    /// </summary>
	    public int? ProductID;

	    /// <summary>
	    /// The result is cached only when ProductID is positive; otherwise null is returned and the
	    /// check is repeated on every read. A missing record caches null.
	    /// </summary>
	    public TProduct Product
	    {
	        get
	        {
	            if (!Product_CACHED)
	            {
	                _Product = null;
	                if (ProductID.HasValue && ProductID.Value > 0)
	                {
	                    try
	                    {
	                        _Product = new TProduct(ProductID.Value, eReadOptions.Archived);
	                    }
	                    catch (RecordNotFoundException)
	                    {
	                    }

	                    Product_CACHED = true;
	                }
	            }

	            return _Product;
	        }
	    }

#pragma warning disable CS0693

	    /// <summary>
	    /// When the value changes, the cache for whichever type ForeignTable currently names is
	    /// cleared, so the next Address or Vehicle read loads the new record.
	    /// </summary>
	    [DataMember]
	    public int ForeignID
	    {
	        get { return _ForeignID; }
	        set
	        {
	            if (propertyChangeChecks(this, _ForeignID, value))
	            {
	                _ForeignID = value;
	                // Ensure cache flag wipe out
	                if (_ForeignTable == TAddress.DatabaseTableName)
	                {
	                    _Address = null;
	                    Address_CACHED = false;
	                }
	                else if (_ForeignTable == TVehicle.DatabaseTableName)
	                {
	                    _Vehicle = null;
	                    Vehicle_CACHED = false;
	                }

	                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
	            }
	        }
	    }

	    /// <summary>
	    /// Does not clear the Address or Vehicle caches itself; the ForeignID and LocationType
	    /// setters do.
	    /// </summary>
	    [DataMember, DatabaseFieldName("ForeignTable")]
	    public string ForeignTable
	    {
	        get { return _ForeignTable; }
	        set
	        {
	            if (propertyChangeChecks(this, _ForeignTable, value))
	            {
	                _ForeignTable = value;
	                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
	            }
	        }
	    }

	    /// <summary>
	    /// Changing the type rewrites ForeignTable and resets ForeignID. ForeignTable is set first,
	    /// so the ForeignID setter clears the cache of the new type. For example, switching to
	    /// Vehicle leaves ForeignID -1, so Vehicle returns null until a positive ID is set.
	    /// </summary>
	    [DataMember]
	    public eProductLocationType LocationType
	    {
	        get { return _LocationType; }
	        set
	        {
	            if (propertyChangeChecks(this, _LocationType, value))
	            {
	                _LocationType = value;
	                if (value == eProductLocationType.CustomAddress)
	                    ForeignTable = TAddress.DatabaseTableName;
	                else if (value == eProductLocationType.ExistingAddress)
	                    ForeignTable = TAddress.DatabaseTableName;
	                else if (value == eProductLocationType.Vehicle)
	                    ForeignTable = TVehicle.DatabaseTableName;
	                else
	                    ForeignTable = "";
	                // -1 is not positive, so the Address and Vehicle getters load nothing until a
	                // real ID is assigned.
	                ForeignID = -1;

	                // A custom address is created, marked changed, parented to this location and
	                // cached, so UpdateSpecific saves it and ForeignID tracks its ID.
	                if (value == eProductLocationType.CustomAddress)
	                {
	                    var custAddr = new TAddress();
	                    custAddr.Add_WithoutSiteRef(true); // We want a custom address in all sites
	                    custAddr.SomethingChanged = true;
	                    custAddr.ParentObject = this;
	                    ForeignID = custAddr.ID;
	                    _Address = custAddr;
	                    Address_CACHED = true;
	                }
	                else
	                {
	                    _Address = null; // Forces a lazy read - note we must null it out as it could have a draft attached
	                    Address_CACHED = false;
	                }

	                _Vehicle = null; // Forces a lazy read
	                Vehicle_CACHED = false;
	                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
	            }
	        }
	    }

	    /// <summary>
	    /// Other locations point here through this column; HasChildren counts them.
	    /// </summary>
	    [DataMember]
	    public int ParentID
	    {
	        get { return _ParentID; }
	        set
	        {
	            if (propertyChangeChecks(this, _ParentID, value))
	            {
	                _ParentID = value;
	                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
	            }
	        }
	    }

	    /// <summary>
	    /// The getter maps null to "", which ToString, DisplayName and the sort in GetList rely on.
	    /// </summary>
	    [DatabaseFieldName("Description")]
	    [GarroraReportOptions(true, true, "Location")]
	    [DataMember]
	    [Garrora.Attributes.ObjectTree("Description", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
	    public string Description
	    {
	        get
	        {
	            if (_Description == null)
	                return "";
	            return _Description;
	        }
	        set
	        {
	            if (propertyChangeChecks(this, _Description, value))
	            {
	                _Description = value;
	                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
	            }
	        }
	    }

	    public override string DisplayName => Description;

	    /// <summary>
	    /// Runs a count query on every read; nothing is cached.
	    /// </summary>
	    public bool HasChildren => Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from ProductLocation where ParentID = {0} {!dad}", _ID)) > 0;

	    /// <summary>
	    /// Batch links for ProductID at this location, or null when ProductID is null; the setter
	    /// ignores assigned values.
	    /// </summary>
	    public List<TBatchLocationLink> Batches
	    {
	        get
	        {
	            if (!Batches_CACHED)
	            {
	                if (ProductID == null)
	                    _Batches = null;
	                else
	                    _Batches = TBatchLocationLink.GetList(ProductID.Value, 0, ID);
	                Batches_CACHED = true;
	            }

	            return _Batches;
	        }
	        set
	        {
	        }
	    }

	    /// <summary>
	    /// Replaces the lazy load with a caller-supplied list; the optimised quantity properties
	    /// then sum it, and passing null makes them return null.
	    /// </summary>
	    public void PatchInStockStuff(List<TBatchLocationLink> preloadBLLs)
	    {
	        _Batches_PreloadedSAs = preloadBLLs;
	        Batches_PreloadedSAs_CACHED = true;
	    }

	    /// <summary>
	    /// Loads the batch links, then, when a product resolves, takes the product's preload
	    /// dictionary keyed by batch-link ID and patches each link with its allocations. A link
	    /// with no entry gets an empty allocation list.
	    /// </summary>
	    public List<TBatchLocationLink> Batches_PreloadedSAs
	    {
	        get
	        {
	            if (!Batches_PreloadedSAs_CACHED)
	            {
	                if (ProductID == null)
	                {
	                    _Batches_PreloadedSAs = null;
	                }
	                else
	                {
	                    _Batches_PreloadedSAs = TBatchLocationLink.GetList(ProductID.Value, 0, ID);
	                }

	                if (Product != null)
	                {
	                    // Preload the SA cache
	                    var preloadSADict = Product.GetPreloadSADictionary();
	                    foreach (var bll in _Batches_PreloadedSAs)
	                    {
	                        if (preloadSADict.ContainsKey(bll.ID))
	                            bll.PatchInStockStuff(preloadSADict[bll.ID]);
	                        else
	                            bll.PatchInStockStuff(new List<TStockAllocation>());
	                    }
	                }

	                Batches_PreloadedSAs_CACHED = true;
	            }

	            return _Batches_PreloadedSAs;
	        }
	        set
	        {
	        }
	    }

	    /// <summary>
	    /// OptimisedProductDetailStock chooses which link list is summed. A null list gives null
	    /// and an empty list gives 0; links holding 5 and 2.5 give 7.5.
	    /// </summary>
	    [GarroraReportOptions(true, true, "Available Qty")]
	    public decimal? AvailableProductQty
	    {
	        get
	        {
	            if (Settings.Products.OptimisedProductDetailStock)
	            {
	                if (Batches_PreloadedSAs == null)
	                    return null;
	                decimal result = 0;
	                foreach (var bll in Batches_PreloadedSAs)
	                {
	                    result = result + bll.AvailableQuantity;
	                }

	                return result;
	            }
	            else
	            {
	                if (Batches == null)
	                    return null;
	                decimal result = 0;
	                foreach (var bll in Batches)
	                {
	                    result = result + bll.AvailableQuantity;
	                }

	                return result;
	            }
	        }
	    }

	    /// <summary>
	    /// Same selection and null rules as AvailableProductQty, summing PhysicalQuantity instead.
	    /// </summary>
	    [GarroraReportOptions(true, true, "Physical Qty")]
	    public decimal? PhysicalProductQty
	    {
	        get
	        {
	            if (Settings.Products.OptimisedProductDetailStock)
	            {
	                if (Batches_PreloadedSAs == null)
	                    return null;
	                decimal result = 0;
	                foreach (var bll in Batches_PreloadedSAs)
	                {
	                    result = result + bll.PhysicalQuantity;
	                }

	                return result;
	            }
	            else
	            {
	                if (Batches == null)
	                    return null;
	                decimal result = 0;
	                foreach (var bll in Batches)
	                {
	                    result = result + bll.PhysicalQuantity;
	                }

	                return result;
	            }
	        }
	    }

	    /// <summary>
	    /// Null when there is no product or no physical quantity. In BasePrice mode, base price
	    /// times quantity is converted from the product currency to the default currency. Otherwise
	    /// the last cost is divided by its exchange rate and rounded to 4 places: cost 12 at rate
	    /// 1.2 gives 10.0000, and quantity 3 gives 30 before conversion. A zero rate returns null
	    /// instead of dividing by zero.
	    /// </summary>
	    [GarroraReportOptions(true, true, "Physical Stock Value")]
	    public decimal? PhysicalStockValueCalculated
	    {
	        get
	        {
	            if (Product == null)
	                return null;
	            else if (PhysicalProductQty != null)
	            {
	                if (Settings.Products.StockValuationMode == Settings.Products.eStockValuationMode.BasePrice)
	                    return Utils.ConvertBetweenExchangeRates(Product.BasePrice * PhysicalProductQty.Value, Product.CurrencyID, Product.Currency.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
	                else
	                {
	                    if (Product.LastCostExchangeRate == 0)
	                        return null;
	                    var last = Rounding.Round(Product.LastCost / Product.LastCostExchangeRate, 4);
	                    return Utils.ConvertBetweenExchangeRates(last * PhysicalProductQty.Value, Product.CurrencyID, Product?.Currency.ExchangeRate ?? 1, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
	                }
	            }

	            return null;
	        }
	    }

	    /// <summary>
	    /// Falls back to "" when this location has no link for the product in ProductID.
	    /// </summary>
	    [GarroraReportOptions(true, true, "BIN Ref")]
	    public string BINRef_ForProductContext
	    {
	        get
	        {
	            if (ProductLocationLink_ForProductContext == null)
	                return "";
	            return ProductLocationLink_ForProductContext.BINRef;
	        }
	    }

	    [GarroraReportOptions(true, false, "ReOrder Level")]
	    public decimal? ReOrderLevel_ForProductContext
	    {
	        get
	        {
	            if (ProductLocationLink_ForProductContext == null)
	                return null;
	            return ProductLocationLink_ForProductContext.ReOrderLevel;
	        }
	    }

	    [GarroraReportOptions(true, false, "ReOrder Qty")]
	    public decimal? ReOrderQty_ForProductContext
	    {
	        get
	        {
	            if (ProductLocationLink_ForProductContext == null)
	                return null;
	            return ProductLocationLink_ForProductContext.ReOrderQty;
	        }
	    }

	    /// <summary>
	    /// True only when both quantities are known and available stock is at or below the level: 4
	    /// against a level of 5 is low stock, and a missing level is never low.
	    /// </summary>
	    [GarroraReportOptions(true, false, "Low Stock")]
	    public bool LowStock_ForProductContext
	    {
	        get
	        {
	            if (AvailableProductQty != null)
	                if (ReOrderLevel_ForProductContext != null)
	                    return AvailableProductQty <= ReOrderLevel_ForProductContext;
	            return false;
	        }
	    }

	    /// <summary>Calculated - No setter required</summary>
	    [GarroraReportOptions(true, true, "Product Category")]
	    public string Product_Category
	    {
	        get
	        {
	            if (Product == null)
	                return null;
	            return Product.ProductCategoryDescription;
	        }
	    }

	    [GarroraReportOptions(true, true, "Product Desc")]
	    public string Product_Desc
	    {
	        get
	        {
	            if (Product == null)
	                return null;
	            return Product.Description;
	        }
	    }

	    [GarroraReportOptions(true, false, "Item Type")]
	    public string Product_ItemType
	    {
	        get
	        {
	            if (Product == null)
	                return null;
	            return Product.ProductTypeAsString;
	        }
	    }

	    /// <summary>Calculated - No setter required</summary>
	    [GarroraReportOptions(true, false, "Base Price")]
	    public string Product_BasePrice_Formatted
	    {
	        get
	        {
	            if (Product == null || Product_BasePrice == null)
	                return "";
	            if (Product.Currency == null)
	                return Product_BasePrice.Value.ToString();
	            return Product_BasePrice.Value.ToString(Product.Currency.DisplayFormat);
	        }
	    }

	    /// <summary>Calculated - No setter required</summary>
	    public decimal? Product_BasePrice
	    {
	        get
	        {
	            if (Product == null)
	                return null;
	            return Product.BasePrice;
	        }
	    }

	    [GarroraReportOptions(true, true, "Waiting Dispatch")]
	    public decimal? Product_WaitingDispatchQuantity // Used by "Product : Waiting Dispatch" Report
	    {
	        get
	        {
	            decimal? totalPhysicalQty;
	            decimal? totalAvailableQty;
	            totalPhysicalQty = PhysicalProductQty;
	            totalAvailableQty = AvailableProductQty;
	            if (totalPhysicalQty == null || totalAvailableQty == null)
	                return null;
	            return totalPhysicalQty.GetValueOrDefault() - totalAvailableQty.GetValueOrDefault();
	        }
	    }

#pragma warning restore CS0693

	    /// <summary>
	    /// Uses ID -1, so no database read happens.
	    /// </summary>
	    public TProductLocation()
	        : this(-1, eReadOptions.none)
	    {
	    }

	    /// <summary>
	    /// Only a positive ID triggers ReadDatabase; otherwise the object starts empty.
	    /// </summary>
	    public TProductLocation(int ItemID, eReadOptions opt)
	        : base(ItemID, opt)
	    {
	        _keepHistory = false;
	        UseLockingForThisObject = false;
	        if (ItemID > 0)
	            ReadDatabase();
	    }

	    public override string ToString()
	    {
	        return Description;
	    }

	    /// <summary>
	    /// Deleting archives the row instead of removing it.
	    /// </summary>
	    protected override eDeleteMethod DeleteMethod()
	    {
	        return eDeleteMethod.Archive;
	    }

	    /// <summary>
	    /// True if this object changed, or the cached address or any cached link reports a deep
	    /// change. It inspects only objects already loaded, so it triggers no database reads.
	    /// </summary>
	    public override bool SomethingChangedDeep
	    {
	        get
	        {
	            var result = false;
	            if (SomethingChanged)
	                result = true;
	            else
	            {
	                if (!result && _Address != null && _Address.SomethingChangedDeep)
	                    result = true;
	                if (!result && _ProductLocationLinksIncludingDeleted != null)
	                {
	                    foreach (var link in _ProductLocationLinksIncludingDeleted)
	                    {
	                        if (link.SomethingChangedDeep)
	                        {
	                            result = true;
	                            break;
	                        }
	                    }
	                }
	            }

	            return result;
	        }
	    }

	    //Overridden methods
	    protected override void UpdateSpecific(bool isDraft, int previousID) // ignore provided value
	    {
	        // Saves in a fixed order: custom address, then the location row, then its links.
	        var columns = new ArrayList();
	        var newVersionNumber = VersionNumber;

	        // Special manipulations first
	        if (LocationType == eProductLocationType.CustomAddress && _Address != null)
	        {
	            // The custom address is saved first, so ForeignID holds its final ID before the
	            // location columns are written.
	            if (_Address.SomethingChanged)
	                _Address.Update();
	            ForeignID = _Address.ID;
	        }

	        if (SomethingChanged || isDraft)
	        {
	            // Columns are written only when something changed or a draft is saved.
	            // LocationType is stored as its enum name, which LoadDataSpecific parses back.
	            columns.Add(new columnInfo("ParentID", ParentID));
	            columns.Add(new columnInfo("Description", Description));
	            columns.Add(new columnInfo("ForeignTable", ForeignTable));
	            columns.Add(new columnInfo("ForeignID", ForeignID));
	            columns.Add(new columnInfo("LocationType", LocationType.ToString()));

	            // DoUpdate returns the row ID and passes back the new version number through the
	            // ref argument.
	            ID = DoUpdate(columns, ref newVersionNumber, isDraft);
	            VersionNumber = newVersionNumber;
	        }

	        // Links are processed only if the list was loaded, after the location row has been
	        // written.
	        if (_ProductLocationLinksIncludingDeleted != null)
	            foreach (var link in _ProductLocationLinksIncludingDeleted)
	            {
	                if (link.SomethingChangedDeep && !link.InMemoryDeleted)
	                {
	                    // Unsaved links with ID 0 or less are added first and then updated.
	                    if (link.ID <= 0)
	                        link.Add(false);
	                    link.Update();
	                }

	                // Only links already stored and marked InMemoryDeleted are deleted; unsaved
	                // deleted links are skipped.
	                if (link.ID > 0 && link.InMemoryDeleted)
	                {
	                    link.Delete();
	                }
	            }
	    }

	    //Overridden methods
	    protected override void LoadDataSpecific(DbDataReader dr)
	    {
	        // A missing column raises IndexOutOfRangeException, which is reported through
	        // MissingColumnError.
	        try
	        {
	            _ParentID = AssignValue(_ParentID, dr["ParentID"]);
	            _Description = AssignValue(_Description, dr["Description"]);
	            _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
	            _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
	            // Horrible work around for old databases that don't have this field yet
	            _LocationType = eProductLocationType.Unknown;
	            // LocationType starts as Unknown and is parsed by enum name, which Enum.Parse also
	            // accepts as a number string such as "3" for Vehicle. A null parse input maps to
	            // Unknown.
	            var tempLocationType = eProductLocationType.Unknown.ToString();
	            tempLocationType = AssignValue(tempLocationType, dr["LocationType"]);
	            try
	            {
	                _LocationType = (eProductLocationType)Enum.Parse(typeof(eProductLocationType), tempLocationType);
	            }
	            catch (ArgumentNullException)
	            {
	                _LocationType = eProductLocationType.Unknown;
	            }
	        }
	        catch (IndexOutOfRangeException Ex)
	        {
	            MissingColumnError(DatabaseTableName, Ex.Message);
	        }
	    }

	    /// <summary>
	    /// Values are stored by name in the LocationType column, so renaming a member changes how
	    /// existing rows parse.
	    /// </summary>
	    public enum eProductLocationType
	    {
	        Unknown = 0,
	        CustomAddress = 1,
	        ExistingAddress = 2,
	        Vehicle = 3
	    }
	}
}
