/*
 * Builds product lists that can be filtered and repriced. GetProductList loads products keyed by
 * ID, can narrow them to chosen stock locations with summed quantities, and then applies
 * trade-list, customer and customer-category prices over the stored sell price. Each pricing step
 * writes OverrideSellPrice, and sometimes OverrideCurrency, instead of the loaded fields, and the
 * SellPrice, Currency and quantity getters prefer those overrides, so the formatted properties
 * show them. The pricing steps share a rounding precision, a currency list and a default currency
 * through ref parameters, so a value set by an earlier step is reused by later ones. The order of
 * the steps sets precedence: trade prices replace unconditionally, while customer and category
 * prices only fill products that have no override yet.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Garrora.Utilities;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{

    /// <summary>
    /// Product record read from the table registered for TProduct; its field attributes map columns
    /// to properties, and its override members let GetProductList change price, currency and
    /// quantities for one call without touching the loaded values.
    /// </summary>
    [System.ComponentModel.TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XProduct>))]
    public class XProduct : XBase, IXClassifications
    {
        /// <summary>
        /// Loaded physical quantity; PhysicalQuantity returns it only while OverridePhysicalQty is
        /// null.
        /// </summary>
        private decimal _PhysicalQuantity;
        /// <summary>
        /// Loaded available quantity; AvailableQuantity returns it only while OverrideAvailableQty
        /// is null.
        /// </summary>
        private decimal _AvailableQuantity;

        #region Public Static Methods

        /// <summary>
        /// Returns products that match either a category, which wins if given, or a
        /// code/description substring. The list can be narrowed to locations and repriced for a
        /// trade price list, a customer, or both. requiredProperties must be non-null; it is read
        /// but not changed, because getProductDict copies it before adding pricing fields. Passing
        /// both tradePriceListID and priceContextCompanyID runs trade pricing first, so a product
        /// on the trade list keeps its trade price and the customer rules only reach the rest.
        /// </summary>
        public static List<XProduct> GetProductList(List<string> requiredProperties, int? searchCategoryID, string searchCodeOrDesc, int? priceContextCompanyID, int? tradePriceListID, List<int> productLocationIDs)
        {
            // Pricing runs only when SellPrice or SellPriceFormatted was requested, so lists that
            // show no sell price skip every pricing query.
            var setupWantsSellPrice = (requiredProperties.Contains(XBase.GetPropertyName(() => new XProduct().SellPrice)) || requiredProperties.Contains(XBase.GetPropertyName(() => new XProduct().SellPriceFormatted)));
            // WaitingDispatchQuantity counts as well because it is computed from the other two
            // quantities.
            var setupWantsAnyQuantityFields = (requiredProperties.Contains(XBase.GetPropertyName(() => new XProduct().AvailableQuantity)) || requiredProperties.Contains(XBase.GetPropertyName(() => new XProduct().PhysicalQuantity)) || requiredProperties.Contains(XBase.GetPropertyName(() => new XProduct().WaitingDispatchQuantity)));

            //Products
            Dictionary<int, XProduct> productDictionary = getProductDict(requiredProperties, searchCategoryID, searchCodeOrDesc, priceContextCompanyID, tradePriceListID, productLocationIDs);

            // A null location list keeps the stored totals and every product. An empty, non-null
            // list removes every product, because no batch links are fetched for it.
            if (setupWantsAnyQuantityFields && productLocationIDs != null)
            {
                overrideQuantitiesAndRemoveProductsNotInLocations(productDictionary, productLocationIDs);
            }

            // These caches are shared by reference with the pricing steps: whichever step runs
            // first fills them and later steps reuse them. They stay null if no pricing step runs.
            var roundingPlaces = (int?)null;
            var currencies = (List<XCurrency>)null;
            var defaultCurrency = (XCurrency)null;

            // Trade prices go first because overrideTradePrices overwrites OverrideSellPrice
            // unconditionally, while the customer steps skip any product that already has one.
            if (tradePriceListID != null && setupWantsSellPrice)
            {
                //price list prices
                overrideTradePrices(tradePriceListID.Value, productDictionary, ref roundingPlaces, ref currencies, ref defaultCurrency);
            }

            if (priceContextCompanyID != null && setupWantsSellPrice)
            {
                // Customer product prices come before category markups. Both leave already-priced
                // products alone, so a product-level customer price takes priority over a category
                // markup.
                overrideCustomerPrices(priceContextCompanyID.Value, productDictionary, ref roundingPlaces, ref currencies, ref defaultCurrency);
                overrideCustomerCategoryPrices(priceContextCompanyID.Value, productDictionary, ref roundingPlaces);
            }

            // Values come back in dictionary order; no sort is applied.
            return productDictionary.Values.ToList();
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the currencies matching a TCurrencySearch with its DAD flag switched on,
        /// requesting only ExchangeRate and DisplayFormat.
        /// </summary>
        private static List<XCurrency> GetCurrencyList() {
            TCurrencySearch search = new TCurrencySearch();
            search.SetIncludeDADFlag(true);


            return new XCurrency().GetList<XCurrency>(new List<string> { "ExchangeRate", "DisplayFormat" }, null, "", search);
        }

        /// <summary>
        /// Appends each name that is not already present, so repeated calls never create
        /// duplicates, and keeps the order of first appearance.
        /// </summary>
        private static void AddRequiredProperties(List<string> requiredProperties, params string[] properties) {
            foreach (var property in properties) {
                if (!requiredProperties.Contains(property)) {
                    requiredProperties.Add(property);
                }
            }
        }

        /// <summary>
        /// Builds an OR group. A category ID gives one EQUALS item and wins over text. Otherwise
        /// the text becomes two LIKE items, so "bolt" is matched as "%bolt%" against either
        /// ProductCode or Description; an empty string is not null and yields "%%". With neither,
        /// null is passed instead of an empty group.
        /// </summary>
        private static Dictionary<int, XProduct> getProductDict(List<string> requiredProperties, int? searchCategoryID, string searchCodeOrDesc, int? priceContextCompanyID, int? tradePriceListID, List<int> productLocationIDs) {
            var productSearch = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
            if (searchCategoryID != null) {
                productSearch.Items.Add(new TSearchCriteriaItem("Category|(int)|Product|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN", eSearchOperator.EQUALS, searchCategoryID));
            }
            else if (searchCodeOrDesc != null) {
                productSearch.Items.Add(new TSearchCriteriaItem("Product Code|(string)|Product|ProductCode", eSearchOperator.LIKE, "%" + searchCodeOrDesc + "%"));
                productSearch.Items.Add(new TSearchCriteriaItem("Description|(string)|Product|Description", eSearchOperator.LIKE, "%" + searchCodeOrDesc + "%"));
            }
            // Works on a copy so that the caller's requiredProperties list is not extended.
            var targetProperties = new List<string>(requiredProperties);
            if ((requiredProperties.Contains("SellPriceFormatted") || requiredProperties.Contains("SellPrice"))) {
                //we will need the base price and the product category ID if we need to work out sell price
                if (priceContextCompanyID != null || tradePriceListID != null) {
                    // The pricing steps read BasePrice, CurrencyID and ProductCategoryID from each
                    // product, so these fields are loaded even when the caller did not ask for
                    // them, but only when a price list or customer is given.
                    AddRequiredProperties(targetProperties, new string[] { "BasePrice", "Markup", "FixedSellingPrice", "CurrencyID", "ProductCategoryID" });
                }
            }
            return new XProduct().GetDictionary<XProduct>(targetProperties, productSearch.Items.Count == 0 ? null : productSearch, "");
        }

        /// <summary>
        /// Replaces each product's quantities with totals over the batch-location links at the
        /// given locations and drops products that have no link there. The IDs are joined with
        /// commas for an IN search, so [3, 7] becomes "3,7".
        /// </summary>
        private static void overrideQuantitiesAndRemoveProductsNotInLocations(Dictionary<int, XProduct> productDictionary, List<int> productLocationIDs) {
            HashSet<int> resultIDs = new HashSet<int>();
            StringBuilder idString = new StringBuilder();
            foreach (var locationID in productLocationIDs) {
                idString.Append(idString.Length == 0 ? locationID.ToString() : "," + locationID.ToString());
            }
            //only include availabe batches IN THE CONTEXT LOCATION(S)
            List<XBatchLocationLink> batchLocationLinks;
            if (productLocationIDs.Count == 0) {
                batchLocationLinks = new List<XBatchLocationLink>();
            }
            else {
                TSearchCriteriaGroup batchLocationLinkSearch = new TSearchCriteriaGroup();
                batchLocationLinkSearch.Items.Add(new TSearchCriteriaItem("Location|(int)|BatchLocationLink|ProductLocationID|PRODUCT_LOCATION_SELECT_BUTTON", eSearchOperator.IN, idString.ToString()));
                batchLocationLinks = new XBatchLocationLink().GetList<XBatchLocationLink>(new List<string> { "AvailableQuantity", "PhysicalQuantity", "ProductID" }, batchLocationLinkSearch.Items.Count == 0 ? null : batchLocationLinkSearch, "");
            }

            // Every product is zeroed first, so a product whose links all sit at other locations
            // cannot show its stored totals; Zeroed marks this interim state.
            foreach (var pair in productDictionary) {
                pair.Value.OverrideAvailableQty = 0;
                pair.Value.OverridePhysicalQty = 0;
                pair.Value.OverrideQtyMode = eOverrideQtyMode.Zeroed;
            }

            // Sums per product across all its links: links at two locations with available 5 and 3
            // give OverrideAvailableQty 8. Links for products outside the dictionary are ignored.
            foreach (var batchLocationLink in batchLocationLinks) {
                if (productDictionary.ContainsKey(batchLocationLink.ProductID)) {
                    productDictionary[batchLocationLink.ProductID].OverrideAvailableQty += batchLocationLink.AvailableQuantity;
                    productDictionary[batchLocationLink.ProductID].OverridePhysicalQty += batchLocationLink.PhysicalQuantity;
                    productDictionary[batchLocationLink.ProductID].OverrideQtyMode = eOverrideQtyMode.QtyFoundForContextLocations;
                    resultIDs.Add(batchLocationLink.ProductID);
                }
            }

            //remove other products too...            
            for (int i = productDictionary.Count - 1; i >= 0; i--) {
                // Walking the indexes backwards, not a foreach, lets entries be removed without
                // breaking enumeration. Every product left has at least one link, so its mode is
                // QtyFoundForContextLocations.
                var pair = productDictionary.ElementAt(i);
                if (!resultIDs.Contains(pair.Key)) {
                    productDictionary.Remove(pair.Key);
                }
            }
        }

        /// <summary>
        /// Applies the customer's per-category markup to products that have no override sell price
        /// and a ProductCategoryID above zero; the first matching category record wins. With
        /// CalcFromBasePrice, BasePrice 80 and Markup 25 give 80 + 80*25/100 = 100, then rounded to
        /// roundingPlaces; otherwise the loaded SellPrice is marked up the same way. No currency
        /// conversion is done here.
        /// </summary>
        private static void overrideCustomerCategoryPrices(int priceContextCompanyID, Dictionary<int, XProduct> productDictionary, ref int? roundingPlaces) {

            // Only a null value is filled, so a precision chosen by an earlier step is kept.
            if (roundingPlaces == null)
            {
                roundingPlaces = Settings.Products.RoundingCalculatedSellPriceDecimalPlaces;
            }

            TSearchCriteriaGroup customerCategorySearch = new TSearchCriteriaGroup();
            customerCategorySearch.Items.Add(new TSearchCriteriaItem("CustomerID|(int)|ProductPricesCustomerCategory|CustomerID", eSearchOperator.EQUALS, priceContextCompanyID));
            // The customer's category rules are fetched once and then searched in memory for each
            // product.
            var customerCategories = new XProductPricesCustomerCategory().GetList<XProductPricesCustomerCategory>(new List<string> { "ProductCategoryID", "Markup", "CalcFromBasePrice" }, customerCategorySearch);
            foreach (var product in productDictionary.Values)
            {
                if (product.ProductCategoryID > 0 && product.OverrideSellPrice == null)
                {
                    var priceCategory = customerCategories.Find(o => o.ProductCategoryID == product.ProductCategoryID);
                    if (priceCategory != null) {
                        // The mode is set only when a category rule matches, so unmatched products
                        // keep their earlier mode.
                        product.PriceOverrideMode = ePriceOverrideMode.CustomerCategory;
                        if (priceCategory.CalcFromBasePrice) {
                            product.OverrideSellPrice = Rounding.Round(product.BasePrice + ((product.BasePrice * priceCategory.Markup) / 100), roundingPlaces.Value);
                        } else {
                            product.OverrideSellPrice = Rounding.Round(product.SellPrice + ((product.SellPrice * priceCategory.Markup) / 100), roundingPlaces.Value);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Applies one customer's per-product prices to products the trade step has not already
        /// priced. A fixed price is copied as it is, unrounded, together with its currency.
        /// Otherwise a markup is applied to BasePrice (UseBasePrice) or to the loaded SellPrice,
        /// rounded, then converted from the record's currency to the product's when they differ. If
        /// the customer has two records for one product, the first one read wins, because the
        /// second finds OverrideSellPrice set.
        /// </summary>
        private static void overrideCustomerPrices(int priceContextCompanyID, Dictionary<int, XProduct> productDictionary, ref int? roundingPlaces, ref List<XCurrency> currencies, ref XCurrency DefaultXCurrency)
		{

			// DefaultXCurrency is the list entry whose ID matches TCurrency.DefaultCurrency, or
			// null if that ID is not in the list.
			if (currencies == null) {
				currencies = GetCurrencyList();
				DefaultXCurrency = currencies.Find(o => o.ID == TCurrency.DefaultCurrency.ID);
			}

			if (roundingPlaces == null)
			{
				roundingPlaces = Settings.Products.RoundingCalculatedSellPriceDecimalPlaces;
			}

			TSearchCriteriaGroup customerPriceSearch = new TSearchCriteriaGroup();
			customerPriceSearch.Items.Add(new TSearchCriteriaItem("CustomerID|(int)|ProductPricesCustomer|CustomerID", eSearchOperator.EQUALS, priceContextCompanyID));
			foreach (XProductPricesCustomer custPrice in new XProductPricesCustomer().GetList<XProductPricesCustomer>(new List<string> { "ProductID", "FixedSellingPrice", "SellPrice", "UseBasePrice", "Markup", "CurrencyID" }, customerPriceSearch))
			{
				if (productDictionary.ContainsKey(custPrice.ProductID))
				{
					var product = productDictionary[custPrice.ProductID];
					if (product.OverrideSellPrice == null)
					{
						// The mode is set before branching because every branch below assigns
						// OverrideSellPrice.
						product.PriceOverrideMode = ePriceOverrideMode.Customer;
						if (custPrice.FixedSellingPrice)
						{
							product.OverrideSellPrice = custPrice.SellPrice;
							// A record CurrencyID of 0 maps to the default currency. An ID missing
							// from the list leaves OverrideCurrency unchanged, so the product's
							// own currency is displayed.
							if (custPrice.CurrencyID == 0)
							{
								product.OverrideCurrency = DefaultXCurrency;
							}
							else if (currencies.Exists(o => o.ID == custPrice.CurrencyID))
							{
								product.OverrideCurrency = currencies.Find(o => o.ID == custPrice.CurrencyID);
							}
						}
						else if (custPrice.UseBasePrice)
						{
							// BasePrice 40 with Markup 10 gives 40 + 4 = 44 before rounding to
							// roundingPlaces. No conversion is done when the record and the
							// product share a currency ID.
							var newPrice = Rounding.Round(product.BasePrice + ((product.BasePrice * custPrice.Markup) / 100), roundingPlaces.Value);
							if (product.CurrencyID == custPrice.CurrencyID)
							{
								product.OverrideSellPrice = newPrice;
							}
							else
							{
								var outputCurr = currencies.Find(o => o.ID == product.CurrencyID);
								var inputCurr = currencies.Find(o => o.ID == custPrice.CurrencyID);
								// If either currency is missing from the list, the unconverted
								// figure is used.
								if (outputCurr == null || inputCurr == null)
								{
									product.OverrideSellPrice = newPrice;
								}
								else
								{
									// The marked-up price is passed as being in the record's
									// currency and converted to the product's currency;
									// OverrideCurrency is not set, so the product's currency is
									// still displayed.
									product.OverrideSellPrice = Utils.ConvertBetweenCurrencies(newPrice, inputCurr, outputCurr);
								}
							}
						}
						else
						{
							// Same as the base-price case but marked up from the loaded sell
							// price; OverrideSellPrice is null here, so SellPrice returns the
							// loaded value.
							var newPrice = Rounding.Round(product.SellPrice + ((product.SellPrice * custPrice.Markup) / 100), roundingPlaces.Value);
							if (product.CurrencyID == custPrice.CurrencyID)
							{
								product.OverrideSellPrice = newPrice;
							}
							else
							{
								var outputCurr = currencies.Find(o => o.ID == product.CurrencyID);
								var inputCurr = currencies.Find(o => o.ID == custPrice.CurrencyID);
								if (outputCurr == null || inputCurr == null)
								{
									product.OverrideSellPrice = newPrice;
								}
								else
								{
									product.OverrideSellPrice = Utils.ConvertBetweenCurrencies(newPrice, inputCurr, outputCurr);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies one trade price list to every listed product on it, using the same three cases
		/// as overrideCustomerPrices. It does not check for an earlier override, so when a product
		/// has duplicate records the last one read wins. It runs first in GetProductList, so its
		/// prices block the customer steps.
		/// </summary>
		private static void overrideTradePrices(int tradePriceListID, Dictionary<int, XProduct> productDictionary, ref int? roundingPlaces, ref List<XCurrency> currencies, ref XCurrency DefaultXCurrency)
		{

			if (roundingPlaces == null)
			{
				roundingPlaces = Settings.Products.RoundingCalculatedSellPriceDecimalPlaces;
			}

			if (currencies == null) {
				currencies = GetCurrencyList();
				DefaultXCurrency = currencies.Find(o => o.ID == TCurrency.DefaultCurrency.ID);
			}
			TSearchCriteriaGroup tradePriceSearch = new TSearchCriteriaGroup();
			tradePriceSearch.Items.Add(new TSearchCriteriaItem("DescriptionID|(int)|ProductPricesTrade|DescriptionID", eSearchOperator.EQUALS, tradePriceListID));
			foreach (XProductPricesTrade tradePrice in new XProductPricesTrade().GetList<XProductPricesTrade>(new List<string> { "ProductID", "FixedSellingPrice", "UseBasePrice", "SellPrice", "Markup", "Discount", "CurrencyID" }, tradePriceSearch))
			{
				if (productDictionary.ContainsKey(tradePrice.ProductID))
				{
					var product = productDictionary[tradePrice.ProductID];
					// The mode is set for every product on the list, whichever branch applies.
					product.PriceOverrideMode = ePriceOverrideMode.Trade;
					if (tradePrice.FixedSellingPrice)
					{
						// Copied unrounded; roundingPlaces only affects markup results.
						product.OverrideSellPrice = tradePrice.SellPrice;
						if (tradePrice.CurrencyID == 0)
						{
							product.OverrideCurrency = DefaultXCurrency;
						}
						else if (currencies.Exists(o => o.ID == tradePrice.CurrencyID))
						{
							product.OverrideCurrency = currencies.Find(o => o.ID == tradePrice.CurrencyID);
						}
					}
					else if (tradePrice.UseBasePrice)
					{
						var newPrice = Rounding.Round(product.BasePrice + ((product.BasePrice * tradePrice.Markup) / 100), roundingPlaces.Value);
						if (product.CurrencyID == tradePrice.CurrencyID)
						{
							product.OverrideSellPrice = newPrice;
						}
						else
						{
							var outputCurr = currencies.Find(o => o.ID == product.CurrencyID);
							var inputCurr = currencies.Find(o => o.ID == tradePrice.CurrencyID);
							if (outputCurr == null || inputCurr == null)
							{
								product.OverrideSellPrice = newPrice;
							}
							else
							{
								product.OverrideSellPrice = Utils.ConvertBetweenCurrencies(newPrice, inputCurr, outputCurr);
							}
						}
					}
					else
					{
						var newPrice = Rounding.Round(product.SellPrice + ((product.SellPrice * tradePrice.Markup) / 100), roundingPlaces.Value);
						if (product.CurrencyID == tradePrice.CurrencyID)
						{
							product.OverrideSellPrice = newPrice;
						}
						else
						{
							var outputCurr = currencies.Find(o => o.ID == product.CurrencyID);
							var inputCurr = currencies.Find(o => o.ID == tradePrice.CurrencyID);
							if (outputCurr == null || inputCurr == null)
							{
								product.OverrideSellPrice = newPrice;
							}
							else
							{
								product.OverrideSellPrice = Utils.ConvertBetweenCurrencies(newPrice, inputCurr, outputCurr);
							}
						}
					}
				}
			}
		}
		#endregion

		protected override string GetDatabaseTableName
        {
            get
            {
                // The table name comes from the metadata registered for TProduct, so this record
                // reads the same table as that type.
                return TConst.ObjectMetadata[typeof(TProduct)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TProductSearch();
        }

        public override Type GetTBaseType()
        {
            // Ties this record type to TProduct, matching the table name and the TProductSearch
            // returned above.
            return typeof(TProduct);
        }

        [XField("ProductType")]
        public string ProductType { get; private set; }
        [XPropertyDependency("this", "ProductType")]
        [GarroraReportOptions(true, true, "Type")]
        public string ProductTypeFormatted
        {
            get
            {
                // Turns the stored value "NonStock" into "Non Stock"; any other value, including
                // null, passes through unchanged.
                if (!string.IsNullOrEmpty(this.ProductType) && this.ProductType == "NonStock")
                {
                    return "Non Stock";
                }
                return this.ProductType;
            }
        }

        /// <summary>
        /// The category pricing step treats zero or less as no category.
        /// </summary>
        [XField("ProductCategoryID")]
        public int ProductCategoryID { get; private set; }
        //performs the lookup to the category description
        [XPropertyDependency("ProductCategory", "Description")]
        public string ProductCategoryDescription
        {
            get
            {
                // Empty when the category join found no row or the category was not loaded.
                if (this.ProductCategory != null)
                {
                    return this.ProductCategory.Description;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Left join on ProductCategoryID that reads active and archived categories, so a product
        /// whose category is archived still gets one.
        /// </summary>
        [XForeignKey("ProductCategory", "ID", "ProductCategoryID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XProductCategory ProductCategory { get; private set; }
        

        [XField("Description")]
        public string Description { get; private set; }

        [XField("PackageDescription")]
        public string PackageDescription { get; private set; }

        [XField("SupplierRef")]
        public string SupplierRef { get; private set; }
        /// <summary>
        /// Set during location filtering; when it is non-null it replaces the loaded physical
        /// quantity.
        /// </summary>
        public decimal? OverridePhysicalQty { get; set; }
        [XField("PhysicalQuantity")]
        public decimal PhysicalQuantity {
            get {
                // The override wins over the loaded value. The private setter writes only the
                // backing field, so loading data never clears an override.
                return OverridePhysicalQty ?? _PhysicalQuantity;
            }
            private set {
                _PhysicalQuantity = value;
            }
        }
        
        /// <summary>
        /// Built from the override-aware getters: physical 10 and available 7 give 3, using the
        /// location totals when overrides are set.
        /// </summary>
        [XPropertyDependency("this", "PhysicalQuantity", "AvailableQuantity")]
        public decimal WaitingDispatchQuantity { get { return this.PhysicalQuantity - this.AvailableQuantity; } }

        /// <summary>
        /// Zeroed after the reset pass, QtyFoundForContextLocations once a link has been summed;
        /// None when no location filtering ran.
        /// </summary>
        public eOverrideQtyMode OverrideQtyMode { get; set; }
        public decimal? OverrideAvailableQty { get; set; }
        [XField("AvailableQuantity")]
        public decimal AvailableQuantity {
            get {
                return OverrideAvailableQty ?? _AvailableQuantity;
            }
            private set {
                _AvailableQuantity = value;
            }
        }
        [XField("DispatchedQuantity")]
        public decimal DispatchedQuantity { get; private set; }

        [XField("ProductCode")]
        public string ProductCode { get; private set; }

        [XField("TaxCodeID")]
        public int TaxCodeID { get; private set; }
        [XField("WeightValue")]
        public decimal WeightValue { get; private set; }
        [XField("WeightUnit")]
        public string WeightUnit { get; private set; }

        [XField("UnitOfSale")]
        public int UnitOfSale { get; private set; }

        [XField("BasePrice")]
        public decimal BasePrice { get; private set; }

        [XField("Markup")]
        public decimal Markup { get; private set; }

        [XField("Discount")]
        public decimal Discount { get; private set; }

        [XField("FixedSellingPrice")]
        public bool FixedSellingPrice { get; private set; }

        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }
        /// <summary>
        /// The precached default currency; the formatted prices fall back to it when Currency is
        /// null.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }
        /// <summary>
        /// Set by the fixed-price cases of the pricing steps; when it is non-null, Currency returns
        /// it instead of the currency loaded for CurrencyID.
        /// </summary>
        public XCurrency OverrideCurrency;
        private XCurrency _Currency;
        /// <summary>
        /// Filled from a precached currency looked up by CurrencyID.
        /// </summary>
        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency {
            get {
                if (OverrideCurrency == null) {
                    return _Currency;
                }
                else {
                    return OverrideCurrency;
                }
            }
            private set {
                _Currency = value;
            }
        }

        /// <summary>
        /// Records which pricing step claimed the product; None when no pricing rule matched.
        /// </summary>
        public ePriceOverrideMode PriceOverrideMode { get; set; }

        [GarroraReportOptions(true, true, "Sell Price", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", "Currency", "DefaultCurrency", "SellPrice")]
        public string SellPriceFormatted {
            get
            {
                // Appends "##" to the currency's DisplayFormat to form a custom numeric format
                // string. It falls back to the default currency's format and then to a plain
                // ToString.
                if (Currency != null) {
                    return this.SellPrice.ToString(Currency.DisplayFormat + "##");
                }
                else if (DefaultCurrency != null)
                {
                    return this.SellPrice.ToString(DefaultCurrency.DisplayFormat + "##");
                }
                return this.SellPrice.ToString();
            }
        }
        [GarroraReportOptions(true, true, "Base Price", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", "Currency", "DefaultCurrency", "BasePrice")]
        public string BasePriceFormatted
        {
            get
            {
                if (Currency != null)
                {
                    // Formatted with Currency, which prefers OverrideCurrency, while BasePrice
                    // itself has no override.
                    return this.BasePrice.ToString(Currency.DisplayFormat + "##");
                }
                else if (DefaultCurrency != null)
                {
                    return this.BasePrice.ToString(DefaultCurrency.DisplayFormat + "##");
                }
                return this.BasePrice.ToString();
            }
        }

        /// <summary>
        /// Set by the pricing steps; a non-null value also tells the later customer and category
        /// steps that the product is already priced.
        /// </summary>
        public decimal? OverrideSellPrice;
        private decimal _SellPrice;
        [XField("SellPrice")]
        public decimal SellPrice
        {
            get
            {
                // The override masks the loaded price rather than replacing it; the private setter
                // writes only _SellPrice.
                return OverrideSellPrice ?? this._SellPrice;
            }
            private set
            {
                this._SellPrice = value;
            }
        }

        [XField("CommissionRate")]
        public decimal CommissionRate { get; private set; }

        [XField("Barcode")]
        public string Barcode { get; private set; }

        [XField("SageDescription")]
        public string SageDescription { get; private set; }

        [XField("SageDepartment")]
        public int SageDepartment { get; private set; }

        [XField("QBListID")]
        public string QBListID { get; private set; }

        [XField("SalesNominalCode2")]
        public string SalesNominalCode2 { get; private set; }

        [XField("PurchaseNominalCode2")]
        public string PurchaseNominalCode2 { get; private set; }

        [XField("AccountsDepartment")]
        public int AccountsDepartment { get; private set; }

        [XField("ManufacturersRef")]
        public string ManufacturersRef { get; private set; }

        [XField("LastCostCurrencyID")]
        public int LastCostCurrencyID { get; private set; }

        [XField("LastCost")]
        public decimal LastCost { get; private set; }

        [XField("LastCostCurrencyFormat")]
        public string LastCostCurrencyFormat { get; private set; }

        [XField("LastCostExchangeRate")]
        public decimal LastCostExchangeRate { get; private set; }

        [XField("LastCostPOID")]
        public int LastCostPOID { get; private set; }

        [XField("LastCostPODate")]
        public DateTime? LastCostPODate { get; private set; }

        [XField("AutoUpdateLastCost")]
        public bool AutoUpdateLastCost { get; private set; }

        /// <summary>
        /// Left join from this product's ID to BatchLocationLink.ProductID, reading active rows
        /// only.
        /// </summary>
        [XForeignKey("[BatchLocationLink]", "ProductID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XBatchLocationLink> BatchLocationLinks { get; private set; }
        #region Classifications
        /// <summary>
        /// Classification container built from ClassificationLinks; the dependency list names the
        /// link fields it reads.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Product, "")]
        [XPropertyDependency("ClassificationLinks", "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText")]
        public TClassificationContainer ClassificationContainer { get; set; }

        /// <summary>
        /// Matches ForeignID to this product's ID and ForeignTable to the literal "Product", so
        /// links from other tables that share the same ID are excluded.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#" + nameof(eClassificationTableName.Product), eXReadOption.Active, eXJoinType.LEFT)]
        public List<XClassificationLink> ClassificationLinks { get; set; }

        public eClassificationTableName ClassificationTable => eClassificationTableName.Product;
        #endregion
        

        #region Inner overrides


        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The string names match the properties BatchLocationLinks, ProductCategory and
            // ClassificationLinks that receive the joined rows.
            ReadList<XProduct, XBatchLocationLink>(path, stuff, "BatchLocationLinks", true);
            ReadSingleton<XProduct, XProductCategory>(path, stuff, "ProductCategory", true);
            ReadList<XProduct, XClassificationLink>(path, stuff, "ClassificationLinks", true);

            
        }

        // read data from the database into the class
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Each requested column is copied into the property of the same name; field names with
            // no case are ignored.
            foreach (XBase.FieldItem fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    case "CurrencyID":
                        this.CurrencyID = XBase.XAssignValue<int>(this.CurrencyID, dr[fieldItem.Ordinal]);
                        break;
                    case "ProductType":
                        this.ProductType = XBase.XAssignValue<string>(this.ProductType, dr[fieldItem.Ordinal]);
                        break;
                    case "AvailableQuantity":
                        // Goes through the private setter, so only the backing field is loaded and
                        // any OverrideAvailableQty keeps masking it.
                        this.AvailableQuantity = XBase.XAssignValue<decimal>(this.AvailableQuantity, dr[fieldItem.Ordinal]);
                        break;
                    case "ProductCategoryID":
                        this.ProductCategoryID = XBase.XAssignValue<int>(this.ProductCategoryID, dr[fieldItem.Ordinal]);
                        break;
                    case "Description":
                        this.Description = XBase.XAssignValue<string>(this.Description, dr[fieldItem.Ordinal]);
                        break;
                    case "PackageDescription":
                        this.PackageDescription = XBase.XAssignValue<string>(this.PackageDescription, dr[fieldItem.Ordinal]);
                        break;
                    case "SupplierRef":
                        this.SupplierRef = XBase.XAssignValue<string>(this.SupplierRef, dr[fieldItem.Ordinal]);
                        break;
                    case "PhysicalQuantity":
                        this.PhysicalQuantity = XBase.XAssignValue<decimal>(this.PhysicalQuantity, dr[fieldItem.Ordinal]);
                        break;
                    case "DispatchedQuantity":
                        this.DispatchedQuantity = XBase.XAssignValue<decimal>(this.DispatchedQuantity, dr[fieldItem.Ordinal]);
                        break;
                    case "ProductCode":
                        this.ProductCode = XBase.XAssignValue<string>(this.ProductCode, dr[fieldItem.Ordinal]);
                        break;
                    case "TaxCodeID":
                        this.TaxCodeID = XBase.XAssignValue<int>(this.TaxCodeID, dr[fieldItem.Ordinal]);
                        break;
                    case "WeightValue":
                        this.WeightValue = XBase.XAssignValue<decimal>(this.WeightValue, dr[fieldItem.Ordinal]);
                        break;
                    case "WeightUnit":
                        this.WeightUnit = XBase.XAssignValue<string>(this.WeightUnit, dr[fieldItem.Ordinal]);
                        break;
                    case "UnitOfSale":
                        this.UnitOfSale = XBase.XAssignValue<int>(this.UnitOfSale, dr[fieldItem.Ordinal]);
                        break;
                    case "BasePrice":
                        this.BasePrice = XBase.XAssignValue<decimal>(this.BasePrice, dr[fieldItem.Ordinal]);
                        break;
                    case "Markup":
                        this.Markup = XBase.XAssignValue<decimal>(this.Markup, dr[fieldItem.Ordinal]);
                        break;
                    case "Discount":
                        this.Discount = XBase.XAssignValue<decimal>(this.Discount, dr[fieldItem.Ordinal]);
                        break;
                    case "FixedSellingPrice":
                        this.FixedSellingPrice = XBase.XAssignValue<bool>(this.FixedSellingPrice, dr[fieldItem.Ordinal]);
                        break;
                    case "SellPrice":
                        this.SellPrice = XBase.XAssignValue<decimal>(this.SellPrice, dr[fieldItem.Ordinal]);
                        break;
                    case "CommissionRate":
                        this.CommissionRate = XBase.XAssignValue<decimal>(this.CommissionRate, dr[fieldItem.Ordinal]);
                        break;
                    case "Barcode":
                        this.Barcode = XBase.XAssignValue<string>(this.Barcode, dr[fieldItem.Ordinal]);
                        break;
                    case "SageDescription":
                        this.SageDescription = XBase.XAssignValue<string>(this.SageDescription, dr[fieldItem.Ordinal]);
                        break;
                    case "SageDepartment":
                        this.SageDepartment = XBase.XAssignValue<int>(this.SageDepartment, dr[fieldItem.Ordinal]);
                        break;
                    case "QBListID":
                        this.QBListID = XBase.XAssignValue<string>(this.QBListID, dr[fieldItem.Ordinal]);
                        break;
                    case "SalesNominalCode2":
                        this.SalesNominalCode2 = XBase.XAssignValue<string>(this.SalesNominalCode2, dr[fieldItem.Ordinal]);
                        break;
                    case "PurchaseNominalCode2":
                        this.PurchaseNominalCode2 = XBase.XAssignValue<string>(this.PurchaseNominalCode2, dr[fieldItem.Ordinal]);
                        break;
                    case "AccountsDepartment":
                        this.AccountsDepartment = XBase.XAssignValue<int>(this.AccountsDepartment, dr[fieldItem.Ordinal]);
                        break;
                    case "ManufacturersRef":
                        this.ManufacturersRef = XBase.XAssignValue<string>(this.ManufacturersRef, dr[fieldItem.Ordinal]);
                        break;
                    case "LastCostCurrencyID":
                        this.LastCostCurrencyID = XBase.XAssignValue<int>(this.LastCostCurrencyID, dr[fieldItem.Ordinal]);
                        break;
                    case "LastCost":
                        this.LastCost = XBase.XAssignValue<decimal>(this.LastCost, dr[fieldItem.Ordinal]);
                        break;
                    case "LastCostCurrencyFormat":
                        this.LastCostCurrencyFormat = XBase.XAssignValue<string>(this.LastCostCurrencyFormat, dr[fieldItem.Ordinal]);
                        break;
                    case "LastCostExchangeRate":
                        this.LastCostExchangeRate = XBase.XAssignValue<decimal>(this.LastCostExchangeRate, dr[fieldItem.Ordinal]);
                        break;
                    case "LastCostPOID":
                        this.LastCostPOID = XBase.XAssignValue<int>(this.LastCostPOID, dr[fieldItem.Ordinal]);
                        break;
                    case "LastCostPODate":
                        this.LastCostPODate = XBase.XAssignValue<DateTime?>(this.LastCostPODate, dr[fieldItem.Ordinal]);
                        break;
                    case "AutoUpdateLastCost":
                        this.AutoUpdateLastCost = XBase.XAssignValue<bool>(this.AutoUpdateLastCost, dr[fieldItem.Ordinal]);
                        break;
                }
            }
        }

        /// <summary>
        /// Which pricing step supplied OverrideSellPrice; None is the default for products that no
        /// rule priced.
        /// </summary>
        public enum ePriceOverrideMode {
            None = 0,
            Customer = 1,
            CustomerCategory = 2,
            Trade = 3
        }
        /// <summary>
        /// State of the quantity overrides set during location filtering; None is the default when
        /// no filtering ran.
        /// </summary>
        public enum eOverrideQtyMode {
            None = 0,
            Zeroed = 1,
            QtyFoundForContextLocations = 2
        }

        #endregion
    }
}
