/*
 * Stores one trade price for a product and works out its effective sell price. PriceType comes
 * from the two stored flags. A Fixed price uses its own stored SellPrice and currency. The other
 * two types add Markup percent to the product's base price or sell price, in the product's
 * currency. The linked product, currency and description are each loaded on first read and kept
 * until their _CACHED flag is cleared. The static list methods build SQL, turn each row into an
 * object through LoadData, and UpdateSpecific writes the values back through the computed getters.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using Garrora.Utilities;

namespace Garrora.Data
{
	/// <summary>
	///
    /// This class represents the table called [ProductPricesTrade] in the database.
	///
    /// </summary>
	public class TProductPricesTrade : TBase
	{
		/// <summary>
		/// Comes from the shared TConst metadata for this type; it is used in every SQL string and
		/// in missing-column errors.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductPricesTrade)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductPricesTrade)].FriendlyName;

		// *** FIELD DECLARATIONS ***
		
		private int				_DescriptionID;
		private int				_ProductID;
		private bool				_FixedSellingPrice;
		private bool				_UseBasePrice;
		private decimal				_SellPrice;
		private decimal				_Markup;
		private decimal				_Discount;
		/// <summary>
		/// Unlike the other fields this one is public, so a direct write skips the CurrencyID
		/// setter: Currency_CACHED is not cleared and afterPropertyChanged is not called.
		/// </summary>
		public int				_CurrencyID;
		private TCurrency			_Currency;
		/// <summary>
		/// Each cached reference has a flag next to it; while the flag is false, the next getter
		/// read loads the reference again from the database.
		/// </summary>
		[GarroraCacheFlag]
		public bool				Currency_CACHED;
		private TProductPricesTradeDescription	_TradePriceDescription;
		[GarroraCacheFlag]
		private bool				ProductPTD_CACHED;
		private TProduct			_Product;
		[GarroraCacheFlag]
		public bool				Product_CACHED;
		
		// *** BASE OVERRIDES ***
		
		protected override string GetObjectFriendlyName  { get { return FriendlyName; } }
		protected override string GetDatabaseTableName  { get { return DatabaseTableName; } }
		
		// *** EXTERNAL FIELDS ***
		public string CurrencyISOCODEA { get { if (Currency == null) return ""; else return Currency.ISOCODEA; } }
		/// <summary>
		/// For any non-fixed price type this returns the product's currency as it is, which can be
		/// null. Otherwise it loads once by CurrencyID.
		/// </summary>
		public TCurrency Currency
		{
			get
			{
				if(Product != null && PriceType != ePriceType.Fixed)
					return Product.Currency;
				if(!Currency_CACHED)
				{
					// The default is set before the lookup, so a CurrencyID of 0 or a missing
					// record both leave DefaultCurrency in place.
					_Currency = TCurrency.DefaultCurrency;
					if(CurrencyID > 0)
					{
						try { _Currency = new TCurrency(CurrencyID, eReadOptions.Archived); }
						catch(Core.Exceptions.RecordNotFoundException) { }			
					}
					Currency_CACHED = true;
				}
				return _Currency;
			}
		}
		
		// *** TRADE SETTINGS ***
		public enum ePriceType
		{
			Fixed,
			CalcFromBase,
			CalcFromSell
		}

		/// <summary>
		/// The setter parses an enum name such as "CalcFromBase". Any value that fails to parse,
		/// null included, is swallowed and PriceType stays as it was.
		/// </summary>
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
					PriceType = (ePriceType) Enum.Parse(typeof(ePriceType), value);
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
				// FixedSellingPrice is checked first, so if both flags are true the type reads as
				// Fixed. If neither is true it falls through to CalcFromSell.
				if(FixedSellingPrice)
				{
					return ePriceType.Fixed;
				}
				if(UseBasePrice)
				{
					return ePriceType.CalcFromBase;
				}
				return ePriceType.CalcFromSell;
			}
			set
			{
				// Both flags go through their own setters, so each change passes
				// propertyChangeChecks and raises afterPropertyChanged. Any enum value outside the
				// three listed leaves both flags unchanged.
				if(value == ePriceType.CalcFromBase)
				{
					FixedSellingPrice  = false;
					UseBasePrice = true;
				}
				else if(value == ePriceType.CalcFromSell)
				{
					FixedSellingPrice = false;
					UseBasePrice = false;
				}
				else if(value == ePriceType.Fixed)
				{
					FixedSellingPrice = true;
					UseBasePrice = false;
				}
			}
		}

		// ** MAIN FIELDS ***

		public int DescriptionID
		{
			get { return _DescriptionID; }
			// The value is stored only when propertyChangeChecks allows it.
			// GetCurrentMethod().Name here is the accessor name "set_DescriptionID", and that name
			// is what afterPropertyChanged receives.
			set { if(propertyChangeChecks(this, _DescriptionID, value, "DescriptionID"))	{ _DescriptionID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		
		public int ProductID
		{
			get { return _ProductID; }
			set { if(propertyChangeChecks(this, _ProductID, value, "ProductID"))	{ _ProductID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}

		public bool FixedSellingPrice
		{
			get { return _FixedSellingPrice; }
			set { if(propertyChangeChecks(this, _FixedSellingPrice, value, "FixedSellingPrice"))	{ _FixedSellingPrice = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		
		public bool UseBasePrice
		{
			get { return _UseBasePrice; }
			set { if(propertyChangeChecks(this, _UseBasePrice, value, "UseBasePrice"))	{ _UseBasePrice = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		
		/// <summary>
		/// The stored _SellPrice is returned only for Fixed; the other types ignore it and compute
		/// a value on every read.
		/// </summary>
		public decimal SellPrice
		{
			get
			{
				if(PriceType == ePriceType.CalcFromBase)
				{
					// Example: base price 100 and Markup 20 give 100 + 100*20/100 = 120. A Markup
					// of -10 gives 90. The result is rounded to the configured number of decimal
					// places. Because Currency returns Product.Currency for this type, the
					// conversion goes from the product's currency to that same currency.
					return Rounding.Round(ProductBasePrice_InPriceCurrency + (ProductBasePrice_InPriceCurrency * Markup / 100), Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
				}
				else if(PriceType == ePriceType.CalcFromSell)
				{
					return Rounding.Round(ProductSellPrice_InPriceCurrency + (ProductSellPrice_InPriceCurrency * Markup / 100), Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
				}
				else
				{
					return _SellPrice;
				}
			}
			// The setter stores the value for every price type, but reads show it only while
			// PriceType is Fixed.
			set { if(propertyChangeChecks(this, _SellPrice, value, "SellPrice"))	{ _SellPrice = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}

		[GarroraReportOptions(true, true, "Supplier")]
		public string Supplier
		{
			get 
			{
				// Returns the company name of the first supplier marked IsDefault. It returns ""
				// when there is no product, no supplier list or no default supplier.
				if (Product == null || Product.ProductSuppliers == null)
					return "";
				
				if (Product != null && Product.ProductSuppliers != null)
				{
					TProductSupplier ps = Product.ProductSuppliers.Find(o => (o.IsDefault));

					if (ps != null && ps.Supplier != null)
						return ps.Supplier.CompanyName;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, true, "Sell Price")]
		public string SellPriceFormatted
		{
			get 
			{
				if(Currency == null)
					return SellPrice.ToString();
				// Adds "##" to the currency's display format to build a custom numeric format
				// string.
				return SellPrice.ToString(Currency.DisplayFormat + "##");
			}
		}

		public decimal Markup
		{
			get 
			{
				// A Fixed price always reports 0, so UpdateSpecific saves 0 as its markup and the
				// stored _Markup is dropped on save.
				if(PriceType == ePriceType.Fixed)
				{
					return 0;
				}
				return _Markup; 
			}
			set { if(propertyChangeChecks(this, _Markup, value, "Markup"))	{ _Markup = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}

		[GarroraReportOptions(true, true, "Markup")]
		public string MarkupFormatted
		{
			get 
			{
				return Markup.ToString() + "%";
			}
		}

		public int CurrencyID
		{
			get 
			{
				// A non-fixed price follows the product's currency ID. The stored _CurrencyID is
				// used only for Fixed, or when the product or its currency cannot be found.
				if(Product != null && Product.Currency != null && PriceType != ePriceType.Fixed)
				{
					return Product.Currency.ID;
				}
				return _CurrencyID;
			}
			set 
			{ 
				if(propertyChangeChecks(this, _CurrencyID, value, "CurrencyID"))	
				{ 
					_CurrencyID = value; 
					// Clearing the flag makes the next Currency read load the currency for the new
					// ID.
					Currency_CACHED = false; 
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
				} 
			}
		}

		// -- EXTERNAL FIELDS --

		public string DefaultPriceTypeInfo
		{
			get 
			{
				// Describes the product's own default pricing, not this record's. For example, a
				// product Markup of -5 gives "Base price -5%".
				if(Product == null)
					return "<product not found!>";
				
				if(Product.FixedSellingPrice)
				{
					return "Fixed Sell Price";
				}
				else
				{
					if(Product.Markup >= 0)
					{
						return "Base price +" + Product.Markup + "%";
					}
					else
					{
						return "Base price -" + (Product.Markup * -1) + "%";
					}
				}
			}
		}
		
		public decimal DefaultProductPrice_InPriceListItemCurrency
		{
			get 
			{
				// If any of the three is missing, the unconverted product-currency amount is
				// returned as it is.
				if(Product == null || Product.Currency == null || Currency == null)
					return DefaultProductPrice_InProductCurrency;
				
				return Utils.ConvertBetweenCurrencies(DefaultProductPrice_InProductCurrency, Product.Currency, Currency);
			}
		}
		
		public decimal DefaultProductPrice_InProductCurrency
		{
			get {
				// A Fixed price, or a missing product, gives 0.
				decimal tempvalue = default(decimal);
				if(Product != null)
				{
					if(PriceType == ePriceType.CalcFromBase)
					{
						tempvalue = Product.BasePrice;
					}
					else if(PriceType == ePriceType.CalcFromSell)
					{
						tempvalue = Product.SellPrice;
					}
				}
				return tempvalue;
			}
		}

		public decimal ProductBasePrice_InProductCurrency
		{
			get 
			{
				decimal tempvalue = default(decimal);
				// calculated by the product
				if(Product != null)
				{
					return Product.BasePrice;
				}
				return tempvalue;
			}
		}
		
		public decimal ProductBasePrice_InPriceCurrency
		{
			get 
			{
				// Falls back to the unconverted base price when the product, its currency or this
				// price's currency is missing.
				if(Product == null || Product.Currency == null || Currency == null)
					return ProductBasePrice_InProductCurrency;
				
				return Utils.ConvertBetweenCurrencies(ProductBasePrice_InProductCurrency, Product.Currency, Currency);
			}
		}
		
		public decimal ProductSellPrice_InProductCurrency
		{
			get 
			{
				decimal tempvalue = default(decimal);
				// calculated by the product
				if(Product != null)
				{
					return Product.SellPrice;
				}
				return tempvalue;
			}
		}
		
		public decimal ProductSellPrice_InPriceCurrency
		{
			get 
			{
				// Same fallback as the base-price version, applied to the product's sell price.
				if(Product == null || Product.Currency == null || Currency == null)
					return ProductSellPrice_InProductCurrency;
				
				return Utils.ConvertBetweenCurrencies(ProductSellPrice_InProductCurrency, Product.Currency, Currency);
			}
		}

		[GarroraReportOptions(true, false, "Price List")]
		public string TradePriceDescription_Description
		{
			get 
			{
				if(TradePriceDescription == null)
					return "";
				return TradePriceDescription.Description;
			}
		}

		public TProductPricesTradeDescription TradePriceDescription
		{
			get
			{
				// Loads from _DescriptionID once. A later change to DescriptionID does not clear
				// ProductPTD_CACHED, so the description already loaded stays until the flag is
				// reset.
				if(!ProductPTD_CACHED)
				{
					_TradePriceDescription = null;
					if(_DescriptionID > 0)
					{
						try { _TradePriceDescription = new TProductPricesTradeDescription(_DescriptionID, eReadOptions.Archived); }
						catch(Core.Exceptions.RecordNotFoundException) { }			
					}
					ProductPTD_CACHED = true;
				}
				return _TradePriceDescription;
			}
			set
			{
				// The setter does not change DescriptionID, so what is saved still follows
				// DescriptionID and not this object.
				_TradePriceDescription = value;
				ProductPTD_CACHED = true;
			}
		}

		public TProduct Product
		{
			get
			{
				// Same loading pattern as TradePriceDescription. The ProductID setter does not
				// clear Product_CACHED, and the Product setter does not change ProductID.
				if(!Product_CACHED)
				{
					_Product = null;
					if(_ProductID > 0)
					{
						try { _Product = new TProduct(_ProductID, eReadOptions.Archived); }
						catch(Core.Exceptions.RecordNotFoundException) { }			
					}
					Product_CACHED = true;
				}
				return _Product;
			}
			set
			{
				_Product = value;
				Product_CACHED = true;
			}
		}

		[GarroraReportOptions(true, true, "Product Description")]
		public string ProductDescription
		{
			get 
			{
				if(Product == null)
					return "";
				return Product.Description;
			}
		}
		
		[GarroraReportOptions(true, false, "Product Category")]
		public string ProductCategory
		{
			get 
			{
				if(Product == null)
					return "";
				return Product.ProductCategoryDescription;
			}
		}
		
		[GarroraReportOptions(true, true, "Product Code")]
		public string ProductCode
		{
			get 
			{
				if(Product == null)
					return "";
				return Product.ProductCode;
			}
		}

		/// <summary>
		/// Base constructor
		/// </summary>
		public TProductPricesTrade() : this(-1, eReadOptions.none) {}

		/// <summary>
		/// An ID of 0 or less, such as the -1 the default constructor passes, creates an unsaved
		/// object without reading the database. History and locking are both turned off for this
		/// type.
		/// </summary>
		public TProductPricesTrade(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;
			UseLockingForThisObject = false;
			if(ItemID > 0)
				ReadDatabase();
		}

		/// <summary>
		/// Copies the typed results into a list of the base type, for callers that work with
		/// TSuperBase.
		/// </summary>
		public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
			List<TSuperBase> returnlist = new List<TSuperBase>(); // create a list of the base type
			foreach(TProductPricesTrade ToParam in GetList(SQL))
			{
				returnlist.Add(ToParam);
			}
			return returnlist;
		}

        public static List<TProductPricesTrade> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", new object[] { DatabaseTableName }));
        }

        public static List<TProductPricesTrade> GetListByDescriptionID(int descriptionID)
        {
            // The {!dad} text is formatted once for each table, with the extra true argument, so
            // the joined query gets it for both the trade price table and the Product table.
            string dadTrade = Sql.Format("{!dad}", true, DatabaseTableName, new object[0]);
            string dadProduct = Sql.Format("{!dad}", true, TProduct.DatabaseTableName, new object[0]);

            // The inner join drops trade prices whose ProductID has no matching Product row.
            return GetList(Sql.Format(
                "select {0}.* " +
                "from {0} " +
                "INNER JOIN [Product] ON ([Product].ID = {0}.[ProductID]) " +
                "where [DescriptionID]={1} " +
                dadTrade + " " + dadProduct,
                new object[] { DatabaseTableName, descriptionID }));
        }

        public static List<TProductPricesTrade> GetListByProductID(int productID)
        {
            return GetList(Sql.Format(
                "select * " +
                "from {0} " +
                "where [ProductID]={1} {!dad}",
                new object[] { DatabaseTableName, productID }));
        }


        // *** GENERIC LIST SELECTOR ***
        private static List<TProductPricesTrade> GetList(string sqlText)
		{
			TProductPricesTrade workObject = new TProductPricesTrade();
			List<TProductPricesTrade> itemsList = new List<TProductPricesTrade>();
			DbContainer db = new DbContainer();
			// -1 means no limit. With this value the break below never triggers, so every row is
			// read.
			int iMaxObjectsToRead = -1;
			try
			{
				// If GetListStart returns no reader, an empty list is returned, and the finally
				// block still runs GetListEnd.
				db = GetListStart(sqlText);
				if(db.dataReader == null)
				return itemsList;
				int recordsAffected = 0;
				while(db.dataReader.Read())
				{
					recordsAffected++;
					// Each row gets a fresh object, filled from the reader's current row.
					workObject = new TProductPricesTrade();
					workObject.LoadData(db.dataReader);
					itemsList.Add(workObject);
					if(iMaxObjectsToRead >= 0 && recordsAffected >= iMaxObjectsToRead)
					break;
				}
			}
			finally
			{
				GetListEnd(db);
			}
			return itemsList;
		}


		// *** DELETE ***
		
		protected override eDeleteMethod DeleteMethod()
		{
			// Deleting archives the record instead of removing the row.
			return eDeleteMethod.Archive;
		}
		
		
		// *** UPDATE ***
		
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{		
			ArrayList cols = new ArrayList();
			int versionNumberHolder = VersionNumber;

			// Nothing is written unless a property changed or the save is a draft.
			if((SomethingChanged) || 
			   (isDraft))
			{
				cols.Add(new columnInfo("DescriptionID", DescriptionID));
				cols.Add(new columnInfo("ProductID", ProductID));
				cols.Add(new columnInfo("FixedSellingPrice", FixedSellingPrice));
				cols.Add(new columnInfo("UseBasePrice", UseBasePrice));
				// Values are saved through the getters, so the computed price is stored. For
				// example, CalcFromBase with base 100 and Markup 20 saves 120.
				cols.Add(new columnInfo("SellPrice", SellPrice));
				cols.Add(new columnInfo("Markup", Markup));
				// Only a Fixed price keeps its own currency. The other types save 0, because they
				// take their currency from the product.
				if(PriceType == ePriceType.Fixed)
				{
					cols.Add(new columnInfo("CurrencyID", CurrencyID));
				}
				else
				{					
					cols.Add(new columnInfo("CurrencyID", 0));
				}
	                 
				// DoUpdate returns the record's ID and passes the new version number back through
				// the ref argument.
				ID = DoUpdate(cols, ref versionNumberHolder, isDraft);
				VersionNumber = versionNumberHolder;
			}
		}
		
		
		
		// *** LOAD ***
		
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// Fields are set directly and not through the setters, so loading raises no change
				// notifications and does not clear any cache flag.
				_DescriptionID = AssignValue(_DescriptionID, dr["DescriptionID"]);
				_ProductID = AssignValue(_ProductID, dr["ProductID"]);
				_FixedSellingPrice = AssignValue(_FixedSellingPrice, dr["FixedSellingPrice"]);
				_UseBasePrice = AssignValue(_UseBasePrice, dr["UseBasePrice"]);
				_SellPrice = AssignValue(_SellPrice, dr["SellPrice"]);
				_Markup = AssignValue(_Markup, dr["Markup"]);
				_CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
			}
			catch(IndexOutOfRangeException exc)
			{
				// A column missing from the result set throws IndexOutOfRangeException, and that
				// is reported through MissingColumnError.
				MissingColumnError(DatabaseTableName, exc.Message);
			}	
		}
	}
}
