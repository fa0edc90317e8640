/*
 * Four classes turn rows of pricing and supplier tables into objects whose properties can only be
 * set from inside the class. Each class looks up its table name in TConst.ObjectMetadata under a
 * matching T type and returns a matching search object. Each fills its XField properties in
 * LoadDataSpecific by switching on the field names XBase hands it and passing the reader value
 * through XAssignValue. The three price classes leave BuildResultSpecific empty, so they load no
 * related records. XProductSupplier uses it to read its Product and Supplier records, and its
 * display properties take strings and quantities from those records, falling back to empty or null
 * when they are absent.
 */
using System.Data.Common;
using System.Collections.Generic;
using Garrora.Search;

namespace Garrora.Data.X
{
    /// <summary>
    /// Holds one row of the table registered for TProductPricesTrade: a description and product
    /// key, two pricing flags, three decimal amounts and a currency key.
    /// </summary>
    public class XProductPricesTrade : XBase
    {
        /// <summary>
        /// The table name is not a literal here; it depends on TConst.ObjectMetadata holding an
        /// entry for TProductPricesTrade, so renaming or unregistering that type breaks this
        /// lookup.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TProductPricesTrade)].DatabaseTable;
            }
        }

        /// <summary>
        /// A new search object is built on every call, so callers never share search state through
        /// this record.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TProductPricesTradeSearch();
        }

        /// <summary>
        /// The name given to XField must match the string in the LoadDataSpecific switch, so rename
        /// both together or the column stops loading.
        /// </summary>
        [XField("DescriptionID")]
        public int DescriptionID { get; private set; }

        [XField("ProductID")]
        public int ProductID { get; private set; }

        [XField("FixedSellingPrice")]
        public bool FixedSellingPrice { get; private set; }

        [XField("UseBasePrice")]
        public bool UseBasePrice { get; private set; }

        [XField("SellPrice")]
        public decimal SellPrice { get; private set; }

        [XField("Markup")]
        public decimal Markup { get; private set; }

        [XField("Discount")]
        public decimal Discount { get; private set; }

        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        /// <summary>
        /// Empty because this record declares no foreign keys, so a result holds only its own
        /// columns.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }
        /// <summary>
        /// Loops over the fields XBase does not handle itself and reads each value by its ordinal
        /// position in the reader. The current property value goes to XAssignValue along with the
        /// raw column value, and the result replaces the property. Names that match no case are
        /// skipped, and a property whose column is not in the list keeps its previous value.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var f in nonXBaseFieldItems)
            {
                switch (f.FieldName)
                {
                    // Each case string must equal the XField name on the property it sets.
                    case "DescriptionID":
                        DescriptionID = XAssignValue(DescriptionID, dr[f.Ordinal]);
                        break;
                    case "ProductID":
                        ProductID = XAssignValue(ProductID, dr[f.Ordinal]);
                        break;
                    case "FixedSellingPrice":
                        FixedSellingPrice = XAssignValue(FixedSellingPrice, dr[f.Ordinal]);
                        break;
                    case "UseBasePrice":
                        UseBasePrice = XAssignValue(UseBasePrice, dr[f.Ordinal]);
                        break;
                    case "SellPrice":
                        SellPrice = XAssignValue(SellPrice, dr[f.Ordinal]);
                        break;
                    case "Markup":
                        Markup = XAssignValue(Markup, dr[f.Ordinal]);
                        break;
                    case "Discount":
                        Discount = XAssignValue(Discount, dr[f.Ordinal]);
                        break;
                    case "CurrencyID":
                        CurrencyID = XAssignValue(CurrencyID, dr[f.Ordinal]);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Holds one row of the table registered for TProductPricesCustomerCategory: a customer and
    /// product category pair, with a markup, a CalcFromBasePrice flag and a currency key, but no
    /// sell price or discount.
    /// </summary>
    public class XProductPricesCustomerCategory : XBase
    {
        /// <summary>
        /// As with the other records, this relies on TConst.ObjectMetadata holding an entry for
        /// TProductPricesCustomerCategory.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TProductPricesCustomerCategory)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TProductPricesCustomerCategorySearch();
        }

        [XField("CustomerID")]
        public int CustomerID { get; private set; }

        [XField("ProductCategoryID")]
        public int ProductCategoryID { get; private set; }

        [XField("Markup")]
        public decimal Markup { get; private set; }

        [XField("CalcFromBasePrice")]
        public bool CalcFromBasePrice { get; private set; }

        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        /// <summary>
        /// Empty because no related records are read for this pair.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }
        /// <summary>
        /// Sets the same five properties that carry XField attributes above, and ignores any other
        /// field name.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var f in nonXBaseFieldItems)
            {
                switch (f.FieldName)
                {
                    case "CustomerID":
                        CustomerID = XAssignValue(CustomerID, dr[f.Ordinal]);
                        break;
                    case "ProductCategoryID":
                        ProductCategoryID = XAssignValue(ProductCategoryID, dr[f.Ordinal]);
                        break;
                    case "Markup":
                        Markup = XAssignValue(Markup, dr[f.Ordinal]);
                        break;
                    case "CalcFromBasePrice":
                        CalcFromBasePrice = XAssignValue(CalcFromBasePrice, dr[f.Ordinal]);
                        break;
                    case "CurrencyID":
                        CurrencyID = XAssignValue(CurrencyID, dr[f.Ordinal]);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Holds one row of the table registered for TProductPricesCustomer, with the same pricing
    /// columns as XProductPricesTrade but keyed by CustomerID instead of DescriptionID.
    /// </summary>
    public class XProductPricesCustomer : XBase
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TProductPricesCustomer)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TProductPricesCustomerSearch();
        }

        [XField("CustomerID")]
        public int CustomerID { get; private set; }

        [XField("ProductID")]
        public int ProductID { get; private set; }

        [XField("FixedSellingPrice")]
        public bool FixedSellingPrice { get; private set; }

        [XField("UseBasePrice")]
        public bool UseBasePrice { get; private set; }

        [XField("SellPrice")]
        public decimal SellPrice { get; private set; }

        [XField("Markup")]
        public decimal Markup { get; private set; }

        [XField("Discount")]
        public decimal Discount { get; private set; }

        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        /// <summary>
        /// Empty because no related records are read for this record.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }
        /// <summary>
        /// Matches the eight XField names above; adding a column means adding both a property and a
        /// case here.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var f in nonXBaseFieldItems)
            {
                switch (f.FieldName)
                {
                    case "CustomerID":
                        CustomerID = XAssignValue(CustomerID, dr[f.Ordinal]);
                        break;
                    case "ProductID":
                        ProductID = XAssignValue(ProductID, dr[f.Ordinal]);
                        break;
                    case "FixedSellingPrice":
                        FixedSellingPrice = XAssignValue(FixedSellingPrice, dr[f.Ordinal]);
                        break;
                    case "UseBasePrice":
                        UseBasePrice = XAssignValue(UseBasePrice, dr[f.Ordinal]);
                        break;
                    case "SellPrice":
                        SellPrice = XAssignValue(SellPrice, dr[f.Ordinal]);
                        break;
                    case "Markup":
                        Markup = XAssignValue(Markup, dr[f.Ordinal]);
                        break;
                    case "Discount":
                        Discount = XAssignValue(Discount, dr[f.Ordinal]);
                        break;
                    case "CurrencyID":
                        CurrencyID = XAssignValue(CurrencyID, dr[f.Ordinal]);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Links a supplier company to a product with its purchase terms. Alongside its own columns it
    /// shows list and report values drawn from the Product and Supplier records that
    /// BuildResultSpecific loads.
    /// </summary>
    public class XProductSupplier : XBase
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TProductSupplier)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TProductSupplierSearch();
        }

        [XField("SupplierID")]
        public int SupplierID { get; private set; }

        [XField("ProductID")]
        public int ProductID { get; private set; }

        /// <summary>
        /// GarroraReportOptions supplies the caption used when this column appears in lists and
        /// reports.
        /// </summary>
        [GarroraReportOptions(true, true, "Unit Of Purchase")]
        [XField("UnitOfPurchase")]
        public int UnitOfPurchase { get; private set; }

        [GarroraReportOptions(true, true, "Supplier Part Ref")]
        [XField("PartRef")]
        public string PartRef { get; private set; }

        /// <summary>
        /// Discount is held as a whole percentage, so this divides by 100 for Percent display: a
        /// stored 12.5 becomes 0.125. XPropertyDependency ties it to this record's Discount field.
        /// </summary>
        [GarroraReportOptions(true, true, "Discount", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", "Discount")]
        public decimal DiscountFormatted
        {
            get
            {
                return Discount / 100;
            }
        }

        [XField("Discount")]
        public decimal Discount { get; private set; }

        [XField("BasePrice")]
        public decimal BasePrice { get; private set; }

        [XField("CostPrice")]
        public decimal CostPrice { get; private set; }

        [GarroraReportOptions(true, true, "Preferred Supplier")]
        [XField("IsDefault")]
        public bool IsDefault { get; private set; }


        // Below are not fields; they are for on screen display

        [GarroraReportOptions(true, false, "Available Qty")]
        [XPropertyDependency("Product", "AvailableQuantity", "ProductType")]
        public decimal? AvailableStockQty
        {
            // Returns null when the product is not loaded or its raw ProductType is not exactly
            // "Stock". The comparison is case-sensitive, so "stock" also gives null. This tests
            // Product.ProductType, not this class's own ProductType property, which returns the
            // formatted text.
            get
            {
                if (Product == null
                    || Product.ProductType != "Stock")
                {
                    return null;
                }

                // The guard above has already ruled out a null Product, so the product's
                // AvailableQuantity passes through unchanged.
                return Product?.AvailableQuantity ?? null;
            }
        }

        [GarroraReportOptions(true, false, "Physical Qty")]
        [XPropertyDependency("Product", "PhysicalQuantity", "ProductType")]
        public decimal? PhysicalStockQty
        {
            // Uses the same "Stock" guard as AvailableStockQty, so a missing or non-stock product
            // shows no physical quantity.
            get
            {
                if (Product == null
                    || Product.ProductType != "Stock")
                {
                    return null;
                }

                // Product is non-null here for the same reason, so PhysicalQuantity is returned as
                // read.
                return Product?.PhysicalQuantity ?? null;
            }
        }

        [GarroraReportOptions(true, false, "Product Category")]
        [XPropertyDependency("Product", "ProductCategoryDescription")]
        public string ProductCategory
        {
            get
            {
                // Returns an empty string rather than null when Product is not loaded, so list
                // columns show blank; the other Product and Supplier text properties below follow
                // the same rule.
                return Product?.ProductCategoryDescription ?? "";
            }
        }

        [GarroraReportOptions(true, true, "Product Code")]
        [XPropertyDependency("Product", "ProductCode")]
        public string ProductCode
        {
            get
            {
                // This is the product's code, not this supplier's PartRef.
                return Product?.ProductCode ?? "";
            }
        }

        [GarroraReportOptions(true, false, "Product Type")]
        [XPropertyDependency("Product", "ProductTypeFormatted")]
        public string ProductType
        {
            get
            {
                // Shows the product's formatted type text, while the stock guards above compare
                // the raw type.
                return Product?.ProductTypeFormatted ?? "";
            }
        }

        [GarroraReportOptions(true, true, "Description")]
        [XPropertyDependency("Product", "Description")]
        public string ProductDescription
        {
            get
            {
                return Product?.Description ?? "";
            }
        }

        [GarroraReportOptions(true, false, "Product Manufacturer's Ref")]
        [XPropertyDependency("Product", "ManufacturersRef")]
        public string ManufacturersRef
        {
            get
            {
                return Product?.ManufacturersRef ?? "";
            }
        }

        [GarroraReportOptions(true, true, "Supplier")]
        [XPropertyDependency("Supplier", "DisplayName")]
        public string SupplierName
        {
            get
            {
                // Supplier is the Company record joined on SupplierID, so this shows that
                // company's display name.
                return Supplier?.DisplayName ?? "";
            }
        }

        [GarroraReportOptions(true, true, "Currency Symbol")]
        [XPropertyDependency("Supplier", "CurrencySymbol")]
        public string SupplierCurrencySymbol
        {
            get
            {
                return Supplier?.CurrencySymbol ?? "";
            }
        }

        [GarroraReportOptions(true, false, "Currency Code")]
        [XPropertyDependency("Supplier", "Currency_ISOCODEA")]
        public string SupplierCurrency_ISOCODEA
        {
            get
            {
                return Supplier?.Currency_ISOCODEA ?? "";
            }
        }

        /// <summary>
        /// Joins the Product table's ID to this record's ProductID with an INNER join, reading only
        /// records marked Active.
        /// </summary>
        [XForeignKey("Product", "ID", "ProductID", eXReadOption.Active, eXJoinType.INNER, "")]
        public XProduct Product { get; private set; }

        /// <summary>
        /// The supplier is read from the Company table, matching its ID to SupplierID, also INNER
        /// and Active.
        /// </summary>
        [XForeignKey("Company", "ID", "SupplierID", eXReadOption.Active, eXJoinType.INNER, "")]
        public XCompany Supplier { get; private set; }

        [GarroraReportOptions(true, true, "Supplier Base Price", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Supplier", "CurrencyDisplayFormat")]
        [XPropertyDependency("this", "BasePrice")]
        public string BasePriceFormatted
        {
            // Without a loaded Supplier, this falls back to the default decimal text with no
            // currency pattern. With one, "##" is added to the supplier's CurrencyDisplayFormat,
            // and the result is used as a .NET custom format string; the two # signs are digit
            // placeholders that print only when significant.
            get
            {
                if (Supplier == null)
                {
                    return BasePrice.ToString();
                }
                return BasePrice.ToString(Supplier.CurrencyDisplayFormat+"##");
            }
        }

        [GarroraReportOptions(true, true, "Supplier Cost Price", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Supplier", "CurrencyDisplayFormat")]
        [XPropertyDependency("this", "CostPrice")]
        public string CostPriceFormatted
        {
            // Formats CostPrice the same way as BasePriceFormatted, so the two columns stay
            // consistent for the same supplier.
            get
            {
                if (Supplier == null)
                {
                    return CostPrice.ToString();
                }
                return CostPrice.ToString(Supplier.CurrencyDisplayFormat + "##");
            }
        }

        [GarroraReportOptions(true, false, "Product Sell Price", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Product", "SellPriceFormatted")]
        public string Product_SellPriceFormatted
        {
            get
            {
                // Passes through the product's already formatted sell price, which uses the
                // product's own formatting, not the supplier's currency pattern.
                return Product?.SellPriceFormatted ?? string.Empty;
            }
        }

        [GarroraReportOptions(true, false, "Product Base Price", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Product", "BasePriceFormatted")]
        public string Product_BasePriceFormatted
        {
            get
            {
                // Like the sell price above, this takes the product's own formatted base price; it
                // differs from BasePriceFormatted, which is this supplier's price.
                return Product?.BasePriceFormatted ?? string.Empty;
            }
        }

        /// <summary>
        /// Reads the Product and Supplier records under the current result path. Every display
        /// property above that reads Product or Supplier gives empty or null until these reads fill
        /// them.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // nameof keeps the property name passed here in step with the Product property if it
            // is renamed.
            ReadSingleton<XProductSupplier, XProduct>(path, stuff, nameof(Product), true);
            ReadSingleton<XProductSupplier, XCompany>(path, stuff, nameof(Supplier), true);
        }
        /// <summary>
        /// Sets only the eight stored columns. Product and Supplier are not set here;
        /// BuildResultSpecific reads them.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var f in nonXBaseFieldItems)
            {
                switch (f.FieldName)
                {
                    case "SupplierID":
                        SupplierID = XAssignValue(SupplierID, dr[f.Ordinal]);
                        break;
                    case "ProductID":
                        ProductID = XAssignValue(ProductID, dr[f.Ordinal]);
                        break;
                    case "UnitOfPurchase":
                        UnitOfPurchase = XAssignValue(UnitOfPurchase, dr[f.Ordinal]);
                        break;
                    case "PartRef":
                        // PartRef is the one string column, and it goes through the same
                        // XAssignValue path as the numeric ones.
                        PartRef = XAssignValue(PartRef, dr[f.Ordinal]);
                        break;
                    case "Discount":
                        // The raw percentage stored here is what DiscountFormatted divides by 100.
                        Discount = XAssignValue(Discount, dr[f.Ordinal]);
                        break;
                    case "BasePrice":
                        BasePrice = XAssignValue(BasePrice, dr[f.Ordinal]);
                        break;
                    case "CostPrice":
                        CostPrice = XAssignValue(CostPrice, dr[f.Ordinal]);
                        break;
                    case "IsDefault":
                        IsDefault = XAssignValue(IsDefault, dr[f.Ordinal]);
                        break;
                }
            }
        }
    }
}
