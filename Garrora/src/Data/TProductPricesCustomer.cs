/*
 * Holds one customer's price for one product as a database row. It has three pricing modes chosen
 * by two stored flags: a fixed sell price in its own currency, or a markup percentage on the
 * product's base or sell price. In the two calculated modes the price, currency and currency ID
 * come from the linked product rather than from the stored fields, and UpdateSpecific saves the
 * calculated price and a currency ID of zero. The customer, product and currency are loaded lazily
 * and cached behind public *_CACHED flags, which the ID setters clear to force a reload. The
 * static GetList overloads build SQL, and the private GetList(string) turns each row into an
 * object through LoadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Data.Common;
using Garrora.Utilities;
using Core.Exceptions;

namespace Garrora.Data
{
    public class TProductPricesCustomer : TBase
    {
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TProductPricesCustomer)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TProductPricesCustomer)].FriendlyName;

        private int _CustomerID;
        private int _ProductID;
        private bool _FixedSellingPrice;
        private bool _UseBasePrice;
        private decimal _SellPrice;
        private decimal _Markup;
        private decimal _Discount;
        private int _CurrencyID;
        private TCompany _Customer;
        /// <summary>
        /// When true, _Customer, even if null, reflects the current CustomerID; only the CustomerID
        /// setter clears it.
        /// </summary>
        [GarroraCacheFlag]public bool Customer_CACHED;
        private TProduct _Product;
        [GarroraCacheFlag]public bool Product_CACHED;

		private TCurrency _Currency;
	    [GarroraCacheFlag]public bool Currency_CACHED;

        //***************  Properties ***************
        //    Add in the sql fields:
        //       PRIMARY KEY  DB_SPECIFIC_IDENTITY_TYPE
        //       [Archived] NOT NULL  DEFAULT(0),
        //       [Deleted] NOT NULL  DEFAULT(0),
        //       [DateAdded] NOT NULL,
        //       [DateModified] ,
        //       [AddedUserID] NOT NULL  DEFAULT(0),
        //       [ModifiedUserID] NOT NULL  DEFAULT(0)   
        protected override String GetObjectFriendlyName { get { return FriendlyName; } }
        protected override String GetDatabaseTableName { get { return DatabaseTableName; } }
        public int CustomerID
        {
            get { return _CustomerID; }
            set
            {
                if (propertyChangeChecks(this, _CustomerID, value, "CustomerID"))
                {
                    _CustomerID = value;
                    // Clearing the flag makes the next read of Customer load the new company.
                    Customer_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Customer")]
        public String CustomerName
        {
            get
            {
                // A missing customer shows as empty text in reports instead of throwing.
                if (Customer == null) return "";
                else return Customer.DisplayName;
            }
        }
        public TCompany Customer
        {
            get
            {
                // Ensure we are not cached
                if (!Customer_CACHED)
                {
                    // The old value is dropped first so that a skipped or failed load leaves null
                    // instead of a previous company. That null is then cached, so a missing
                    // company is not looked up again until CustomerID changes.
                    _Customer = null;

                    // Load if we can
                    if (CustomerID > 0)
                    {
                        try
                        {
                            _Customer = new TCompany(CustomerID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                            // Item not found, just leave null...
                        }
                    }

                    Customer_CACHED = true;
                }

                return _Customer;
            }
        }
        public int ProductID
        {
            get { return _ProductID; }
            set
            {
                if (propertyChangeChecks(this, _ProductID, value, "ProductID"))
                {
                    _ProductID = value;
                    // The next read of Product loads the new ID.
                    Product_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public bool FixedSellingPrice
        {
            get { return _FixedSellingPrice; }
            set
            {
                if (propertyChangeChecks(this, _FixedSellingPrice, value, "FixedSellingPrice"))
                {
                    _FixedSellingPrice = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public bool UseBasePrice
        {
            get { return _UseBasePrice; }
            set
            {
                if (propertyChangeChecks(this, _UseBasePrice, value, "UseBasePrice"))
                {
                    _UseBasePrice = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public decimal SellPrice
        {
            get 
            {
                // The calculated modes ignore _SellPrice and return the product price in this
                // row's currency plus Markup percent, rounded to the configured places. With a
                // base price of 80 and a Markup of 25, the result is 80 + 80*25/100 = 100.
                if (PriceType == ePriceType.CalcFromBase) 
                    return Rounding.Round(ProductBasePrice_InPriceCurrency + (ProductBasePrice_InPriceCurrency * Markup / 100), Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                if (PriceType == ePriceType.CalcFromSell) 
                    return Rounding.Round(ProductSellPrice_InPriceCurrency + (ProductSellPrice_InPriceCurrency * Markup / 100), Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                // Only Fixed mode returns the stored price.
                return _SellPrice;
            }
            set
            {
                // The setter always stores into _SellPrice, but the getter returns that value only
                // in Fixed mode.
                if (propertyChangeChecks(this, _SellPrice, value, "SellPrice"))
                {
                    _SellPrice = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Sell Price")]
        // We need to ensure this uses the display format of the currency
        public string SellPriceFormatted
        {
            get
            {
                // With no currency the plain decimal text is used; otherwise the currency's
                // DisplayFormat with "##" appended becomes the format string.
                if (Currency == null) return SellPrice.ToString();
                else return SellPrice.ToString(Currency.DisplayFormat + "##");
            }
        }

        public String DefaultPriceTypeInfo
        {
            get
            {
                if (Product == null) return "<product not found!>";
                // These texts describe the product's own default pricing, taken from the product's
                // FixedSellingPrice and Markup rather than this row's. A product Markup of -5
                // gives "Base price -5%".
                if (Product.FixedSellingPrice) return "Fixed Sell Price";

                // If we have a product we can print out how it applies..
                if (Product.Markup >= 0) return "Base price +" + Product.Markup.ToString() + "%";
                else return "Base price -" + (Product.Markup * -1).ToString() + "%";
            }
        }

        public decimal DefaultProductPrice_InPriceListItemCurrency
        {
            get
            {
                // In the calculated modes Currency returns Product.Currency, so both currencies
                // passed to the conversion are the product's.
                if (Product != null && Product.Currency != null && Currency != null)
                    return Utils.ConvertBetweenCurrencies(DefaultProductPrice_InProductCurrency, Product.Currency, Currency);
                else
                    return DefaultProductPrice_InProductCurrency;
            }
        }

        public decimal DefaultProductPrice_InProductCurrency
        {
            get
            {
                // new decimal() is zero, so Fixed mode or a missing product gives 0.
                decimal ret = new decimal(); 
                if (Product != null)
                {
                    if (PriceType == ePriceType.CalcFromBase)
                    {
                        ret = Product.BasePrice;
                    }
                    else if (PriceType == ePriceType.CalcFromSell)
                    {
                        ret = Product.SellPrice;
                    }
                }
                return ret;
            }
        }

        public decimal ProductBasePrice_InProductCurrency
        {
            get
            {
                decimal ret = new decimal();
                // Returns 0 when the product could not be loaded.
                if (Product != null) return Product.BasePrice;
                return ret;
            }
        }

        public decimal ProductBasePrice_InPriceCurrency
        {
            get
            {
                if (Product != null && Product.Currency != null && Currency != null)
                    return Utils.ConvertBetweenCurrencies(ProductBasePrice_InProductCurrency, Product.Currency, Currency);
                else
                    return ProductBasePrice_InProductCurrency;
            }
        }

        public decimal ProductSellPrice_InProductCurrency
        {
            get
            {
                decimal ret = new decimal();
                // Returns 0 when the product could not be loaded.
                if (Product != null) return Product.SellPrice;
                return ret;
            }
        }

        public decimal ProductSellPrice_InPriceCurrency
        {
            get
            {
                if (Product != null && Product.Currency != null && Currency != null)
                    return Utils.ConvertBetweenCurrencies(ProductSellPrice_InProductCurrency, Product.Currency, Currency);
                else
                    return ProductSellPrice_InProductCurrency;
            }
        }

        public decimal Markup
        {
            get
            {
                // Fixed mode reports a markup of 0 whatever is stored, and UpdateSpecific saves
                // that 0.
                if (PriceType == ePriceType.Fixed) return 0;
                return _Markup;
            }
            set
            {
                if (propertyChangeChecks(this, _Markup, value, "Markup"))
                {
                    _Markup = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        [GarroraReportOptions(true, true, "Markup")]
        public string MarkupFormatted
        {
            get
            {
                return Markup.ToString() + "%";
            }
        }
        public decimal Discount
        {
            get { return _Discount; }
            set
            {
                if (propertyChangeChecks(this, _Discount, value, "Discount"))
                {
                    _Discount = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public int CurrencyID
        {
            get
            {
                // Outside Fixed mode the product's currency ID takes the place of _CurrencyID, as
                // long as the product and its currency load.
                if ((Product != null) && (Product.Currency != null) && (PriceType != ePriceType.Fixed)) 
                    return Product.Currency.ID;
                else
                    return _CurrencyID;
            }
            set
            {
                if (propertyChangeChecks(this, _CurrencyID, value, "CurrencyID"))
                {
                    _CurrencyID = value;
                    // Clearing the flag makes Currency reload on its next read in Fixed mode or
                    // when there is no product.
                    Currency_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Pricing Type")]
        public string PriceTypeString
        {
            get
            {
                return PriceType.ToString();
            }
            set
            {
                try
                {
                    // Enum.Parse here is case-sensitive. Failures such as null or an unknown name
                    // are swallowed and leave PriceType unchanged. A numeric string such as "7"
                    // parses to an unnamed value, which the PriceType setter ignores.
                    PriceType = (ePriceType)Enum.Parse(typeof(ePriceType), value); 
                }
                catch
                {
                }
            }
        }

        public ePriceType PriceType
        {
            get
            {
                // Fixed takes priority when both flags are set, so FixedSellingPrice true with
                // UseBasePrice true reads as Fixed.
                if (FixedSellingPrice) return ePriceType.Fixed;
                if (UseBasePrice) return ePriceType.CalcFromBase;
                return ePriceType.CalcFromSell;
            }
            set
            {
                // Both flags are set through their properties, so each passes the change checks;
                // any value other than the three names changes nothing.
                if (value == ePriceType.CalcFromBase)
                {
                    FixedSellingPrice = false;
                    UseBasePrice = true;
                }
                else if (value == ePriceType.CalcFromSell)
                {
                    FixedSellingPrice = false;
                    UseBasePrice = false;
                }
                else if (value == ePriceType.Fixed)
                {
                    FixedSellingPrice = true;
                    UseBasePrice = false;
                }
            }
        }

        /// <summary>
        /// Fixed has the value 0, so default(ePriceType) is Fixed.
        /// </summary>
        public enum ePriceType
        {
            Fixed,
            CalcFromBase,
            CalcFromSell
        }

        // Product is a property because it is cached and we only want to access it when needed
        public TProduct Product
        {
            get
            {
                // Ensure we are not cached
                if (!Product_CACHED)
                {
                    // Same caching rule as Customer: a failed load caches null until ProductID
                    // changes.
                    _Product = null;

                    // Load if we can
                    if (_ProductID > 0)
                    {
                        try
                        {
                            // Read with AnyButDraft; a RecordNotFoundException leaves _Product
                            // null.
                            _Product = new TProduct(_ProductID, eReadOptions.AnyButDraft);
                        }
                        catch (RecordNotFoundException)
                        {
                            // Item not found, just leave null...
                        }
                    }

                    Product_CACHED = true;
                }

                return _Product;
            }
            set
            {
                // Sets the object and marks it cached without changing _ProductID, so ProductID
                // and the saved column keep the earlier ID.
                _Product = value;
                Product_CACHED = true;

            }
        }

        [GarroraReportOptions(true, true, "Product Desc")] // Deliberatly short to ensure it fits
        public String ProductDescription
        {
            get 
            {
                if (Product == null) return "";
                return Product.Description;
            }
        }

        [GarroraReportOptions(true, true, "Product Category")]
        public String ProductCategory
        {
            get
            {
                if (Product == null) return "";
                else return Product.ProductCategoryDescription;
            }
        }

        [GarroraReportOptions(true, true, "Product Code")]
        public String ProductCode
        {
            get
            {
                if (Product == null) return "";
                return Product.ProductCode;
            }
        }

		[GarroraReportOptions(true, false, "Currency")]
		public String CurrencyISOCODEA
		{
			get
			{
				// Empty text when no currency is available.
				if (Currency == null) return "";
				return Currency.ISOCODEA;
			}
		}

		public TCurrency Currency
        {
            get 
            {
                // Non-fixed prices use the product's currency and skip the cache; Product.Currency
                // may itself be null.
                if ((Product != null) && (PriceType != ePriceType.Fixed)) 
                    return Product.Currency;

                // Ensure we are not cached
                if (!Currency_CACHED)
                {
                    // Reached only with no product or in Fixed mode, where CurrencyID returns
                    // _CurrencyID. An ID of zero or a missing row falls back to
                    // TCurrency.DefaultCurrency.
                    _Currency = TCurrency.DefaultCurrency;

                    // Load if we can
                    if (CurrencyID > 0)
                    {
                        try
                        {
                            _Currency = new TCurrency(CurrencyID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException)
                        {
                            // Item not found, keep the default currency...
                        }
                    }

                    Currency_CACHED = true;
                }

                return _Currency;
            }
        }

        //***************  Constructors ***************
        public TProductPricesCustomer() : this(-1, eReadOptions.none) { }
        public TProductPricesCustomer(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            // Both flags are set before the read so they are already in place while the row loads.
            UseLockingForThisObject = false;
            if (ItemID > 0) ReadDatabase();
        }

        //***************  Public Static Methods ***************
        public static List<TProductPricesCustomer> GetList()
        {
            return GetList(
                Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TProductPricesCustomer> GetList(int customerID)
        {
            // The {!dad} filter is built separately for this table and for the product table, and
            // both are appended to the joined query.
            string queryfilter = Sql.Format("{!dad}",true,TProductPricesCustomer.DatabaseTableName);
            string productqueryfilter = Sql.Format("{!dad}", true, TProduct.DatabaseTableName);
            // The inner join drops prices whose product row is absent, and selecting {0}.* keeps
            // only this table's columns for LoadDataSpecific.
            return GetList(
                Sql.Format("select {0}.* from {0} INNER JOIN [Product] ON ([Product].ID = {0}.[ProductID]) where [CustomerID]={1} "+queryfilter+" "+productqueryfilter, TProductPricesCustomer.DatabaseTableName, customerID));
        }

        public static List<TProductPricesCustomer> GetListByProductID(int productID)
        {
            return GetList(
                Sql.Format("select * from {0} where [ProductID]={1} {!dad}", DatabaseTableName, productID));
        }

        public static List<TProductPricesCustomer> GetListByCustomerIDProductID(int customerID, int productID)
        {
            return GetList(
                Sql.Format("select * from {0} where [CustomerID]={1} AND [ProductID]={2} {!dad}", DatabaseTableName, customerID, productID));
        }

        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> ret = new List<TSuperBase>();

            // The caller's SQL runs exactly as given and must return this table's columns;
            // otherwise LoadDataSpecific reports a missing column.
            List<TProductPricesCustomer> list = GetList(SQL);
            foreach (TProductPricesCustomer item in list)
            {
                ret.Add(item);
            }
            return ret;
        }

        private static List<TProductPricesCustomer> GetList(String sqlText)
        {
            TProductPricesCustomer c = new TProductPricesCustomer();
            List<TProductPricesCustomer> ret = new List<TProductPricesCustomer>();
            TSuperBase.DbContainer dbToUse = new TSuperBase.DbContainer();
            // A value of -1 means no row limit; GetListEnd in the finally block runs even after
            // the early return on a null reader.
            int maxRows = -1;
            try
            {
                dbToUse = TProductPricesCustomer.GetListStart(sqlText);
                if (dbToUse.dataReader == null) return ret;
                int ReadCount = 0;
                while (dbToUse.dataReader.Read())
                {
                    ReadCount++;

                    // A new object per row keeps each list entry distinct.
                    c = new TProductPricesCustomer();
                    c.LoadData(dbToUse.dataReader);
                    ret.Add(c);
                    if ((maxRows >= 0) && (ReadCount >= maxRows)) break;
                }
            }
            finally { GetListEnd(dbToUse); }
            return ret;
        }

        //***************  Base Overridden Methods ***************
        override protected eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList ValueList = new ArrayList();

            int newVersionNumber = VersionNumber;

            // Nothing is written unless a property changed or a draft is saved.
            if (SomethingChanged || isDraft)
            {
                ValueList.Add(new columnInfo("CustomerID", CustomerID));
                ValueList.Add(new columnInfo("ProductID", ProductID));
                ValueList.Add(new columnInfo("FixedSellingPrice", FixedSellingPrice));
                ValueList.Add(new columnInfo("UseBasePrice", UseBasePrice));
                // Saves the getter's value, so the calculated modes store the calculated, rounded
                // price rather than the last value assigned.
                ValueList.Add(new columnInfo("SellPrice", SellPrice));
                ValueList.Add(new columnInfo("Markup", Markup));
                ValueList.Add(new columnInfo("Discount", Discount));
                // Only Fixed prices keep their own currency. Calculated ones save 0 and take the
                // product's currency again through CurrencyID when read back.
                if (PriceType == ePriceType.Fixed) 
                    ValueList.Add(new columnInfo("CurrencyID", CurrencyID));
                else
                    ValueList.Add(new columnInfo("CurrencyID", 0));

                // The returned ID and the by-ref version number are copied back onto this object.
                ID = DoUpdate(ValueList, ref newVersionNumber, isDraft);

                VersionNumber = newVersionNumber;
            }
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            
            try
            {
                // A missing column stops the reads at that point; the fields after it keep their
                // earlier values, and MissingColumnError reports the table.
                _CustomerID = AssignValue(_CustomerID, dr["CustomerID"]);
                _ProductID = AssignValue(_ProductID, dr["ProductID"]);
                _FixedSellingPrice = AssignValue(_FixedSellingPrice, dr["FixedSellingPrice"]);
                _UseBasePrice = AssignValue(_UseBasePrice, dr["UseBasePrice"]);
                _SellPrice = AssignValue(_SellPrice, dr["SellPrice"]);
                _Markup = AssignValue(_Markup, dr["Markup"]);
                _Discount = AssignValue(_Discount, dr["Discount"]);
                _CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
