/*
 * Links a product to one supplier, holding that supplier's part reference, unit of purchase, base
 * price, discount percentage, stored cost price and a default flag. Changing BasePrice or Discount
 * recalculates CostPriceStored through its own setter. Setting IsDefault to true clears the flag
 * on the other suppliers in the parent TProduct's in-memory list. Supplier and Product are loaded
 * lazily by ID and cached behind flags that the ID setters reset, and Currency and the formatted
 * price strings come from the cached supplier. Loading and saving follow the shared pattern of
 * LoadDataSpecific, UpdateSpecific and the private GetList reader loop.
 */
using System.Reflection;
using System.Collections;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Garrora.Utilities;
using System.Xml.Serialization;
using System.Linq;
using System.Data.Common;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using System.Net.Http;

namespace Garrora.Data
{
    // *********************************************
    // Data-object file for TProductSupplier
    // *********************************************

    public class TProductSupplier : TBase
    {

        //Private fields
        private int _SupplierID; //int
        private int _ProductID; //int
        private int _UnitOfPurchase; //int
        private string _PartRef; //nvarchar(50)
        private decimal _BasePrice;
        private decimal _Discount;
        private decimal _CostPriceStored;
        private bool _IsDefault;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        public bool IsDefault
        {
            get
            {
                return _IsDefault;
            }

            set
            {
                if (propertyChangeChecks(this, _IsDefault, value, "IsDefault"))
                {
                    _IsDefault = value;

                    // Only setting true touches other suppliers. Setting false clears this one
                    // alone, so a product can be left with no default supplier.
                    if (value)
                    {
                        // Siblings are reached only when ParentObject is a TProduct; otherwise
                        // just this object's flag changes.
                        if (ParentObject != null && ParentObject is TProduct)
                        {
                            foreach (TProductSupplier suppPrice in ((TProduct)ParentObject).ProductSuppliers)
                            {
                                // Ensure no other suppliers can be set as default
                                if (!ReferenceEquals(suppPrice, this))
                                {
                                    // The check above compares by reference, so only this exact
                                    // instance is skipped, and every other entry is cleared
                                    // through its own setter. Setting false there never enters the
                                    // true branch, so the loop does not recurse.
                                    suppPrice.IsDefault = false;
                                }
                            }
                        }
                    }

                    // Update cascade of changes
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int SupplierID
        {
            get
            {
                return _SupplierID;
            }
            set
            {
                if (propertyChangeChecks(this, _SupplierID, value, "SupplierID"))
                {
                    _SupplierID = value;
                    // Resetting the flag makes the next Supplier read rerun its lookup for the new
                    // ID.
                    Supplier_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ProductID
        {
            get
            {
                return _ProductID;
            }
            set
            {
                if (propertyChangeChecks(this, _ProductID, value, "ProductID"))
                {
                    _ProductID = value;
                    // Resetting the flag makes the next Product read rerun its lookup for the new
                    // ID.
                    Product_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int UnitOfPurchase
        {
            get
            {
                return _UnitOfPurchase;
            }
            set
            {
                if (propertyChangeChecks(this, _UnitOfPurchase, value, "UnitOfPurchase"))
                {
                    _UnitOfPurchase = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("PartRef")]
        public string PartRef
        {
            get
            {
                return _PartRef;
            }
            set
            {
                if (propertyChangeChecks(this, _PartRef, value, "PartRef"))
                {
                    _PartRef = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal BasePrice
        {
            get
            {
                return _BasePrice;
            }
            set
            {
                if (propertyChangeChecks(this, _BasePrice, value, "BasePrice"))
                {
                    // _BasePrice is assigned before RecalcCostPrice so the new price is used. The
                    // cost price's own afterPropertyChanged fires before this one.
                    _BasePrice = value;
                    RecalcCostPrice();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal Discount
        {
            get
            {
                return _Discount;
            }
            set
            {
                if (propertyChangeChecks(this, _Discount, value, "Discount"))
                {
                    _Discount = value;
                    // _Discount is assigned first so RecalcCostPrice sees the new percentage.
                    RecalcCostPrice();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string DiscountFormatted
        {
            get
            {
                // Discount is a percentage. Decimal keeps its scale when printed, so 15 shows as
                // 15% and 12.50 as 12.50%.
                return Discount.ToString() + "%";
            }

        }
        public string BasePriceFormatted
        {
            get
            {
                // Reading Currency goes through Supplier, which may load the company from the
                // database on first use. With no currency, the price is printed without any
                // display format.
                if (Currency == null)
                {
                    return BasePrice.ToString();
                }
                return BasePrice.ToString(Currency.DisplayFormat + "##");
            }
        }
        public string CostPriceStoredFormatted
        {
            get
            {
                // Same currency fallback as BasePriceFormatted: plain ToString when there is no
                // supplier currency.
                if (Currency == null)
                {
                    return CostPriceStored.ToString();
                }


                return CostPriceStored.ToString(Currency.DisplayFormat + "##");
            }
        }

        public decimal CostPriceStored
        {
            get
            {
                return _CostPriceStored;
            }
            set
            {
                if (propertyChangeChecks(this, _CostPriceStored, value, "CostPriceStored"))
                {
                    _CostPriceStored = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

	    private void RecalcCostPrice()
	    {
            // Applies Discount as a percentage of BasePrice; for example, 80 with 15 gives 80 -
            // (80 * 15) / 100 = 68. The result is then rounded to the decimal places set in
            // Settings.Products. It goes through the CostPriceStored setter, so a value set by
            // hand or loaded from the CostPrice column stands until BasePrice or Discount next
            // changes.
            this.CostPriceStored = Garrora.Utilities.Rounding.Round(this.BasePrice - ((this.BasePrice * this.Discount) / 100),
                Settings.Products.RoundingCalculatedCostPriceDecimalPlaces);
	    }


        public TCompany Supplier
        {
            get
            {
                // The flag is set even when SupplierID is 0 or less and nothing is loaded. A null
                // supplier then stays cached until SupplierID or Supplier is set.
                if (!Supplier_CACHED)
                {
                    if (this.SupplierID > 0)
                    {
                        _Supplier = new TCompany(this.SupplierID, eReadOptions.Any_USE_WITH_CARE);
                    }

                    // Initialise cache flag
                    Supplier_CACHED = true;
                }
                return _Supplier;
            }
            set
            {
                // Compares IDs rather than objects, so assigning a different instance with the
                // same ID changes nothing. A null value throws on value.ID before any field
                // changes.
                if (propertyChangeChecks(this, _SupplierID, value.ID, "Supplier"))
                {
                    // Writes _SupplierID directly instead of going through SupplierID. It marks
                    // the cache valid so the getter returns the given object rather than reloading
                    // it.
                    _SupplierID = value.ID;
                    _Supplier = value;
                    this.Supplier_CACHED = true;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraCacheFlag] private bool Supplier_CACHED = false;
        private TCompany _Supplier;



        public TProduct Product
        {
            get
            {
                // Read-only counterpart of Supplier. On first read it loads the product for a
                // positive ProductID and caches it, and otherwise it caches null.
                if (!Product_CACHED)
                {
                    if (this.ProductID > 0)
                    {
                        _Product = new TProduct(this.ProductID, eReadOptions.Any_USE_WITH_CARE);
                    }

                    // Initialise cache flag
                    Product_CACHED = true;
                }
                return _Product;
            }
        }
        [GarroraCacheFlag] private bool Product_CACHED = false;
        private TProduct _Product;

	    public TCurrency Currency
	    {
	        get
	        {
	            // Null when there is no supplier; otherwise the currency the supplier company
	            // carries.
	            if (this.Supplier != null)
	            {
	                return this.Supplier.Currency;
	            }
                return null;
	        }
	    }


        /// <summary>
        /// Constructor
        /// </summary> 
        public TProductSupplier() : this(-1, eReadOptions.none) { }

        /// <summary>
        /// The parameterless form passes -1 with eReadOptions.none, so only a positive ItemID
        /// triggers ReadDatabase, after _keepHistory has been cleared.
        /// </summary>
        public TProductSupplier(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0) { ReadDatabase(); }
        }


        /// <summary>
        /// Static methods
        /// </summary>

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductSupplier)].DatabaseTable;
        /// <summary>
        /// Both values are looked up when the type is initialised, from TConst.ObjectMetadata keyed
        /// by this type, and every query in this file uses the table name.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductSupplier)].FriendlyName;

        //Gets the records of one product
        public static List<TProductSupplier> GetList(int productID)
        {
            // Selects the rows for one product by [ProductID].
            return GetList(Sql.Format("select * from {0} where [ProductID]={1} {!dad}", DatabaseTableName, productID));
        }

        public override TBase Root
        {
            get
            {
                // Resolved through FindRoot with TProduct as the target type.
                return FindRoot(typeof(TProduct));
            }
        }


        public static List<TProductSupplier> GetList()
        {
            // Selects every row of the table with no where clause and no {!dad} token, unlike the
            // per-product query.
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        //Main function that returns data, used by all the above
        private static List<TProductSupplier> GetList(string sqlText)
        {
            Data.TProductSupplier returnObj = new TProductSupplier();
            List<TProductSupplier> ItemsList = new List<TProductSupplier>();
            //
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            // At -1 the row cap never triggers, so every row the reader returns is turned into an
            // object.
            int maxRows = -1;
            try
            {
                // dbContainer was pre-filled with an empty container, so if this call throws, the
                // finally block still has something to pass to GetListEnd.
                dbContainer = TSuperBase.GetListStart(sqlText);
                // Returning on a null reader still goes through the finally block, so GetListEnd
                // runs on every path.
                if (dbContainer.dataReader == null)
                {
                    // No data matching criteria
                    return ItemsList;
                }
                int rowsRead = 0;

                // Add any found items
                while (dbContainer.dataReader.Read())
                {
                    rowsRead += 1;
                    // Each row gets its own new object, so the list entries stay separate.
                    returnObj = new TProductSupplier();
                    returnObj.LoadData(dbContainer.dataReader, false);
                    ItemsList.Add(returnObj);
                    if (maxRows >= 0 && rowsRead >= maxRows)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer);
            }

            return ItemsList;

        }//GetList

        protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        /// <summary>
        /// Creates a new database record (if ID is "new") or updates an existing one 
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList TBObjectData = new ArrayList();
            // VersionNumber travels through a local so DoUpdate can change it by ref. It is copied
            // back only when an update ran.
            int tempVersionNumber = VersionNumber;

            // Only do database update if something has actually changed
            if (SomethingChanged || isDraft)
            {
                TBObjectData.Add(new columnInfo("SupplierID", SupplierID));
                TBObjectData.Add(new columnInfo("ProductID", ProductID));
                TBObjectData.Add(new columnInfo("UnitOfPurchase", UnitOfPurchase));
                TBObjectData.Add(new columnInfo("PartRef", PartRef));
                TBObjectData.Add(new columnInfo("BasePrice", BasePrice));
                TBObjectData.Add(new columnInfo("Discount", Discount));
                // CostPriceStored is saved to the CostPrice column, the same name LoadDataSpecific
                // reads it back from.
                TBObjectData.Add(new columnInfo("CostPrice", CostPriceStored));
                TBObjectData.Add(new columnInfo("IsDefault", IsDefault));

                // The returned value becomes ID, so a newly created link picks up its identifier
                // here.
                ID = DoUpdate(TBObjectData, ref tempVersionNumber, isDraft);

                VersionNumber = tempVersionNumber;
            }
        }

        //Load object data from database
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Fields are assigned directly, so loading neither recalculates the cost price nor
                // runs the IsDefault sibling clearing.
                _SupplierID = AssignValue(_SupplierID, dr["SupplierID"]);
                _ProductID = AssignValue(_ProductID, dr["ProductID"]);
                _UnitOfPurchase = AssignValue(_UnitOfPurchase, dr["UnitOfPurchase"]);
                _PartRef = AssignValue(_PartRef, dr["PartRef"]);
                _BasePrice = AssignValue(_BasePrice, dr["BasePrice"]);
                _Discount = AssignValue(_Discount, dr["Discount"]);
                _CostPriceStored = AssignValue(_CostPriceStored, dr["CostPrice"]);
                _IsDefault = AssignValue(_IsDefault, dr["IsDefault"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // The reader's string indexer throws IndexOutOfRangeException for an unknown
                // column. Fields read before it keep their new values and the rest keep their old
                // ones.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }//LoadDataSpecific

    }
    
}
