/*
 * Models one invoice line for lists and reports. LoadDataSpecific copies its stored columns from a
 * data reader, and BuildResultSpecific attaches the joined invoice, product allocation and three
 * purchase-order item linker lists. Most other properties are report columns computed from those
 * values. They either pass invoice or allocation values through with empty or null fallbacks, or
 * derive money figures: a sell total, a cost total (from linked purchase-order items or from
 * CostEach), and conversions from the invoice currency into the default currency. Several getters
 * compute once and keep the result in a private field guarded by a _CACHED flag, which nothing in
 * this class clears, so loading and joining must finish before any of them is first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garrora.Data.X.Interfaces;
using Garrora.ReportClasses;
using Garrora.Utilities;
namespace Garrora.Data.X
{
    public class XInvoiceItem : XBase, IXItemHasStockAllocations
    {
        /// <summary>
        /// The table name comes from metadata registered for TInvoiceItem, not for this
        /// XInvoiceItem type.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TInvoiceItem)].DatabaseTable; }
        }

        /// <summary>
        /// Passes every argument through to the generic base overload, with this class as the row
        /// type the report is built from.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour,
            int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XInvoiceItem>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Each call returns a new TInvoiceItemSearch instance.
        /// </summary>
        public override Search.TSearch GetSearchObject()
        {
            return new Search.TInvoiceItemSearch();
        }

        public override string GetSearchIDFieldName { get { return "Item ID|(string)|InvoiceItem|ID"; } }

        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Invoice", "CompanyClassificationContainer")]
        public TClassificationContainer InvoiceCompanyClassificationContainer
        {
            // Null when no invoice row was joined, because the Invoice foreign key is a left join.
            get { return Invoice != null ? Invoice.CompanyClassificationContainer : null; }
        }

        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, true, "Qty", GarroraReportOptions.eSummaryType.None)]
        [XPropertyDependency("this", "Quantity")]
        [XPropertyDependency("ProductAllocation", "Quantity")]
        public decimal EffectiveQuantity
        {
            // The joined allocation's quantity replaces the line's own Quantity whenever an
            // allocation is present. For example, Quantity 5 with an allocation of 3 gives 3.
            // Total still uses Quantity, while CostTotal uses this value.
            get { return ProductAllocation == null ? Quantity : ProductAllocation.Quantity; }
        }

        [GarroraReportOptions(true, true, "Part Ref")]
        [XField("PartReference")]
        [XGroupable]
        public string PartReference { get; private set; }

        [XPropertyDependency("this", "Quantity", "UnitOfSale", "Price", "Markup", "ItemGroupQty")]
        public decimal Total
        {
            get
            {
                // A UnitOfSale of 0 is treated as 1 so the division cannot throw. Example:
                // Quantity 10, UnitOfSale 5, Price 4 gives 10 / 5 * 4 = 8.
                decimal result = Quantity / (UnitOfSale == 0 ? 1 : UnitOfSale) * Price;
                // Markup is a percentage figure, so 12.5 on a result of 8 adds 8 / 100 * 12.5 =
                // 1.00, and the sum 9.00 is rounded to two places.
                decimal markup = (result / 100.0M) * Markup;
                result = Rounding.Round(result + markup, 2);
                // A line in an item group found on the invoice is multiplied by the group
                // quantity. For example, 9.00 with a group quantity of 3 gives 27.00. This second
                // rounding call passes no place count.
                if (ItemGroupQty.HasValue)
                    return Rounding.Round(result * ItemGroupQty.Value);
                else
                    return result;
            }
        }

        /// <summary>
        /// Matched against the ID of an XItemGroup in Invoice.ItemGroups by ItemGroupQty and
        /// ItemGroupDesc.
        /// </summary>
        [XField("GroupID")]
        public int GroupID { get; private set; }

        [GarroraReportOptions(true, false, "Accounts Department")]
        [XGroupable]
        [XField("AccountsDepartment")]
        public int AccountsDepartment { get; private set; }

        [GarroraReportOptions(true, false, "Price Each (before markup)", GarroraReportOptions.eDisplayFormat.None,
           GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Invoice", "Currency")]
        [XPropertyDependency("this", "Price")]
        public string PriceFormatted
        {
            // Uses the invoice currency's DisplayFormat only when both the invoice and its
            // currency are loaded; otherwise it falls back to the plain decimal ToString.
            get { return Invoice != null && Invoice.Currency != null ? Price.ToString(Invoice.Currency.DisplayFormat) : Price.ToString(); }
        }

        [XField("Price")]
        public decimal Price { get; private set; }

        [GarroraReportOptions(true, false, "Price Each", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Invoice", "Currency")]
        [XPropertyDependency("this", "SellEachPrice")]
        public string SellEachPriceFormatted
        {
            get
            {
                // Same fallback rule as PriceFormatted, but applied to the marked-up unit price.
                return Invoice != null && Invoice.Currency != null
                    ? SellEachPrice.ToString(Invoice.Currency.DisplayFormat)
                    : SellEachPrice.ToString();
            }
        }

        [XPropertyDependency("this", "Price", "Markup")]
        public decimal SellEachPrice
        {
            // Not rounded. Price 20 with Markup 15 gives 20 + 20 * 15 / 100 = 23.
            get { return Price + (Price * Markup / 100.0M); }
        }

        [GarroraReportOptions(true, false, "Markup", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", "Markup")]
        public decimal MarkupForDisplay
        {
            // Markup is stored as a whole percentage (15), so dividing by 100 gives the fraction
            // 0.15 for the Percent display format.
            get { return Markup / 100.0M; }
        }

        [XField("Markup")]
        public decimal Markup { get; private set; }

        [GarroraReportOptions(true, false, "Cost Each", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Invoice", "Currency")]
        [XPropertyDependency("this", "CostEach")]
        public string CostEachPriceFormatted
        {
            get
            {
                // Same currency-format fallback as PriceFormatted, applied to CostEach.
                return Invoice != null && Invoice.Currency != null
                    ? CostEach.ToString(Invoice.Currency.DisplayFormat)
                    : CostEach.ToString();
            }
        }

        [XField("CostEach")]
        public decimal CostEach { get; private set; }

        [GarroraReportOptions(true, false, "Unit Of Sale")]
        [XField("UnitOfSale")]
        public int UnitOfSale { get; private set; }

        [XField("Quantity")]
        public decimal Quantity { get; private set; }

        [XField("CostFromPOItem")]
        public bool CostFromPOItem { get; private set; }

        [GarroraReportOptions(true, false, "Item Date")]
        [XField("ItemDate")]
        public DateTime ItemDate { get; private set; }

        [GarroraReportOptions(true, false, "Tax Rate", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", "TaxRate")]
        public decimal TaxRateForDisplay
        {
            // Stored as a whole percentage like Markup, so 20 becomes 0.20.
            get { return TaxRate / 100.0M; }
        }

        [XField("TaxRate")]
        public decimal TaxRate { get; private set; }

        [GarroraReportOptions(true, false, "Domestic Reverse Charge Rate", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", "DRCRate")]
        public decimal? DRCRateForDisplay
        {
            // A rate of zero or below yields null rather than 0%, so lines without a reverse
            // charge show no value.
            get { return (DRCRate <= 0) ? (decimal?)null : (DRCRate / 100.0M); }
        }

        [XField("DRCRate")]
        public decimal DRCRate { get; private set; }

        [XField("DRCAmount")]
        public decimal DRCAmount { get; private set; }

        /// <summary>
        /// Cache for DRCAmountNativeCurrency. The flag, not a null check, marks it as filled,
        /// because a null result is also a valid cached value.
        /// </summary>
        private decimal? _DRCAmountNativeCurrency;
        private bool DRCAmountNativeCurrency_CACHED = false;
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Domestic Reverse Charge", GarroraReportOptions.eDisplayFormat.Money,
            GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DRCAmount", "DefaultCurrency")]
        [XPropertyDependency("Invoice", "ExchangeRate", "Currency")]
        public decimal? DRCAmountNativeCurrency
        {
            get
            {
                if (!DRCAmountNativeCurrency_CACHED)
                {
                    // Converts from the invoice currency to the default currency only when both
                    // currencies are loaded and the invoice rate is non-zero. Otherwise the stored
                    // DRCAmount is used unconverted.
                    if (Invoice != null && Invoice.Currency != null &&
                        DefaultCurrency != null &&
                        Invoice.ExchangeRate != 0)
                    {
                        _DRCAmountNativeCurrency =
                            Utils.ConvertBetweenExchangeRates(DRCAmount,
                                                              Invoice.Currency.ID,
                                                              Invoice.ExchangeRate,
                                                              DefaultCurrency.ID,
                                                              DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _DRCAmountNativeCurrency = DRCAmount;
                    }

                    // A zero amount, whether converted or not, is stored as null, so lines without
                    // a reverse charge yield null instead of 0.
                    if (_DRCAmountNativeCurrency == 0)
                    {
                        _DRCAmountNativeCurrency = null;
                    }
                    DRCAmountNativeCurrency_CACHED = true;
                }
                return _DRCAmountNativeCurrency;
            }
        }

        [XField("Description_PlainText")]
        [GarroraReportOptions(true, true, "Description")]
        public string Description_PlainText { get; private set; }

        [GarroraReportOptions(true, false, "Product Category")]
        [XPropertyDependency("ProductAllocation", "ProductCategory")]
        [XGroupable]
        public string ProductCategory
        {
            // This and the following product columns return an empty string when no allocation was
            // joined.
            get { return ProductAllocation != null ? ProductAllocation.ProductCategory : string.Empty; }
        }

        [GarroraReportOptions(true, false, "Product Code")]
        [XPropertyDependency("ProductAllocation", "ProductCode")]
        [XGroupable]
        public string ProductCode
        {
            get { return ProductAllocation != null ? ProductAllocation.ProductCode : string.Empty; }
        }

        [GarroraReportOptions(true, false, "Product Desc")]
        [XPropertyDependency("ProductAllocation", "ProductDescription")]
        [XGroupable]
        public string ProductDescription
        {
            get { return ProductAllocation != null ? ProductAllocation.ProductDescription : string.Empty; }
        }

        [GarroraReportOptions(true, false, "Product Weight")]
        [XPropertyDependency("ProductAllocation", "ProductWeight")]
        public string ProductWeight
        {
            get { return ProductAllocation != null ? ProductAllocation.ProductWeight : string.Empty; }
        }

        [GarroraReportOptions(true, false, "Package Description")]
        [XPropertyDependency("ProductAllocation", "ProductPackageDescription")]
        public string ProductPackageDescription
        {
            get { return ProductAllocation != null ? ProductAllocation.ProductPackageDescription : string.Empty; }
        }

        /// <summary>
        /// Left join, so lines without a product allocation load with this property null.
        /// </summary>
        [XForeignKey("ProductAllocation", "ID", "ProductAllocationID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XProductAllocation ProductAllocation { get; private set; }

        [XPropertyDependency("ProductAllocation", "Quantity")]
        public decimal? ProductAllocationQuantity
        {
            // The cast to decimal? gives the conditional a common type with null. No allocation
            // yields null, not 0.
            get { return ProductAllocation != null ? (decimal?)ProductAllocation.Quantity : null; }
        }

        [XPropertyDependency("ProductAllocation", "StockAllocationQuantity")]
        public decimal? StockAllocationQuantity
        {
            get
            {
                // The allocation value is already nullable, so null can come either from a missing
                // allocation or from the allocation itself.
                return ProductAllocation != null ? ProductAllocation.StockAllocationQuantity : null;
            }
        }

        [XPropertyDependency("ProductAllocation", "BINRef")]
        [GarroraReportOptions(true, false, "BIN Ref")]
        [XGroupable]
        public string BINRef
        {
            get { return ProductAllocation != null ? ProductAllocation.BINRef : string.Empty; }
        }

        /// <summary>
        /// Left join on InvoiceID, so every invoice-derived property below guards against this
        /// being null.
        /// </summary>
        [XForeignKey("Invoice", "ID", "InvoiceID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XInvoice Invoice { get; private set; }

        /// <summary>
        /// The dependency attributes name POItemLinkers for SQL Server and POItemLinkers1 and
        /// POItemLinkers2 for Access. The count itself always uses the merged list.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "POItemLinkers", "ID", "POID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "POItemLinkers1", "ID", "POID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "POItemLinkers2", "ID", "POID")]
        public int POItemCount
        {
            // Zero when all three linker lists are absent, and also when the merged list is empty.
            get { return EffectivePOItemLinkers == null ? 0 : EffectivePOItemLinkers.Count; }
        }

        /// <summary>
        /// Filled through the precache attribute rather than a column. Every conversion below
        /// checks it for null before use.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        /// <summary>
        /// Sums each linker's TotalNativeCurrency, treating a missing value as 0, and converts each
        /// one from the default currency into the invoice currency. The conversion runs only when
        /// both the invoice and the default currency are loaded; otherwise values are added
        /// unconverted. A null list gives 0. This converts in the opposite direction from the
        /// *NativeCurrency properties and uses Invoice.CurrencyID rather than Invoice.Currency.
        /// </summary>
        private decimal CalcPOItemsInInvoiceCurrency(List<XVPOItemLinker> validPOItemLinkers)
        {
            decimal result = 0;
            if (validPOItemLinkers != null)
            {
                foreach (XVPOItemLinker poi in validPOItemLinkers)
                {
                    decimal poiVal = poi.TotalNativeCurrency.HasValue ? poi.TotalNativeCurrency.Value : 0;
                    if (Invoice != null && DefaultCurrency != null)
                    {
                        poiVal = Utils.ConvertBetweenExchangeRates(poiVal, DefaultCurrency.ID, DefaultCurrency.ExchangeRate, Invoice.CurrencyID, Invoice.ExchangeRate);
                    }
                    result += poiVal;
                }
            }
            return result;
        }

        [XPropertyDependency("this", "GroupID")]
        [XPropertyDependency("Invoice", "ItemGroups_Qty")]
        public decimal? ItemGroupQty
        {
            get
            {
                // The flag is set even when no group is found, so a missing group is cached as
                // null and never looked up again.
                if (!ItemGroupQty_CACHED)
                {
                    _ItemGroupQty = null;
                    XItemGroup group = null;
                    if (Invoice != null && Invoice.ItemGroups != null)
                    {
                        // The first group whose ID equals GroupID is used. If nothing matches,
                        // group stays null.
                        group = Invoice.ItemGroups.Find(o => o.ID == GroupID);
                    }

                    // Null when there is no invoice, no group list or no matching group. Total and
                    // CostTotal then skip the group multiplier.
                    _ItemGroupQty = group != null ? (decimal?)group.Qty : null;
                    ItemGroupQty_CACHED = true;
                }
                return _ItemGroupQty;
            }
        }

        private decimal? _ItemGroupQty;
        private bool ItemGroupQty_CACHED = false;

        [XPropertyDependency("this", "GroupID")]
        [XPropertyDependency("Invoice", "ItemGroups_Desc")]
        [GarroraReportOptions(true, false, "Group")]
        [XGroupable]
        public string ItemGroupDesc
        {
            get
            {
                // Same once-only lookup as ItemGroupQty, but a missing group yields an empty
                // string instead of null.
                if (!ItemGroupDesc_CACHED)
                {
                    _ItemGroupDesc = null;
                    XItemGroup group = null;
                    if (Invoice != null && Invoice.ItemGroups != null)
                    {
                        group = Invoice.ItemGroups.Find(o => o.ID == GroupID);
                    }

                    _ItemGroupDesc = group != null ? group.Description : string.Empty;
                    ItemGroupDesc_CACHED = true;
                }
                return _ItemGroupDesc;
            }
        }

        private string _ItemGroupDesc;
        private bool ItemGroupDesc_CACHED = false;

        [XPropertyDependency("Invoice", "POLinkers_POID")]
        public int InvoicePOLinkers_POID
        {
            get
            {
                // Always 0. The attribute ties it to the invoice's POLinkers_POID, and CostTotal
                // lists it among its dependencies.
                return 0;
            }
        }

        private decimal _CostTotal;
        private bool CostTotal_CACHED = false;

        [XPropertyDependency("this", "POItemsTotalInInvoiceCurrency", "CostFromPOItem", "POItemCount", "EffectiveQuantity",
                             "UnitOfSale", "CostEach", "ItemGroupQty", "InvoicePOLinkers_POID", "CurrencyID", "ExchangeRate", "DefaultCurrency")]
        [XPropertyDependency("Invoice", "ExchangeRate", "CurrencyID")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "POItemLinkers", "TotalNativeCurrency")]
        [XPropertyDependency(Core.eDatabaseType.Access, "POItemLinkers1", "TotalNativeCurrency")]
        [XPropertyDependency(Core.eDatabaseType.Access, "POItemLinkers2", "TotalNativeCurrency")]
        public decimal CostTotal
        {
            get
            {
                if (!CostTotal_CACHED)
                {
                    // Starts empty so the count check below is safe when the invoice or the
                    // linkers are missing.
                    List<XVPOItemLinker> validPOItemLinkers = new List<XVPOItemLinker>();
                    if (EffectivePOItemLinkers != null && Invoice != null && Invoice.EffectivePOLinkers != null)
                    {
                        // Only linkers that carry a POID can be matched against the invoice's PO
                        // links.
                        List<XVPOItemLinker> linkersWithPOIDS = EffectivePOItemLinkers.FindAll(o => o.POID.HasValue);
                        foreach (XVPOItemLinker poi in linkersWithPOIDS)
                        {
                            // Keeps only linkers whose PO is also linked to the invoice. For
                            // example, item linkers with POIDs 7, 9 and null against an invoice
                            // linked to PO 7 leave just the linker for 7.
                            if (Invoice.EffectivePOLinkers.Exists(o => o.POID == poi.POID.Value))
                            {
                                validPOItemLinkers.Add(poi);
                            }
                        }
                    }

                    // The purchase-order path is chosen only when CostFromPOItem is set and at
                    // least one linker survived the filter. Otherwise the cost comes from CostEach
                    // even if the flag is set. The PO path applies neither the group multiplier
                    // nor rounding.
                    if (CostFromPOItem && validPOItemLinkers.Count > 0)
                    {
                        _CostTotal = CalcPOItemsInInvoiceCurrency(validPOItemLinkers);
                    }
                    else
                    {
                        // A UnitOfSale of 0 becomes 1, as in Total, to avoid dividing by zero.
                        decimal unitOfSale = UnitOfSale;
                        if (unitOfSale == 0)
                            unitOfSale = 1;
                        // Uses EffectiveQuantity, so an allocation's quantity takes precedence.
                        // Example: quantity 6, unit of sale 3, CostEach 2.50 gives 5.00, and a
                        // group quantity of 2 makes it 10.00.
                        decimal nonGroupQtyTotal = (EffectiveQuantity / unitOfSale) * CostEach;
                        if (ItemGroupQty.HasValue)
                            _CostTotal = Rounding.Round(nonGroupQtyTotal * ItemGroupQty.Value);
                        else
                            _CostTotal = Rounding.Round(nonGroupQtyTotal);
                    }
                    CostTotal_CACHED = true;
                }
                return _CostTotal;
            }
        }

        private List<XVPOItemLinker> _EffectivePOItemLinkers;
        private bool EffectivePOItemLinkers_CACHED = false;
        public List<XVPOItemLinker> EffectivePOItemLinkers
        {
            get
            {
                if (!EffectivePOItemLinkers_CACHED)
                {
                    // Null is kept only when all three source lists are null. If any list exists,
                    // the result is a list, possibly empty.
                    _EffectivePOItemLinkers = null;
                    if (POItemLinkers != null ||
                        POItemLinkers1 != null ||
                        POItemLinkers2 != null)
                    {
                        // Concatenates POItemLinkers, then POItemLinkers1, then POItemLinkers2 in
                        // that order, without removing duplicates. The result is cached, so
                        // BuildResultSpecific must have filled the lists before the first read.
                        _EffectivePOItemLinkers = new List<XVPOItemLinker>();
                        if (POItemLinkers != null)
                        {
                            _EffectivePOItemLinkers.AddRange(POItemLinkers);
                        }
                        if (POItemLinkers1 != null)
                        {
                            _EffectivePOItemLinkers.AddRange(POItemLinkers1);
                        }
                        if (POItemLinkers2 != null)
                        {
                            _EffectivePOItemLinkers.AddRange(POItemLinkers2);
                        }
                    }
                    EffectivePOItemLinkers_CACHED = true;
                }
                return _EffectivePOItemLinkers;
            }
        }

        /// <summary>
        /// The three linker lists use the same key columns and join options and differ only in the
        /// first attribute argument. Each is read by name in BuildResultSpecific.
        /// </summary>
        [XForeignKey("VPOItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[InvoiceItem]|ID", eXReadOption.NONE_UseWithCare,
            eXJoinType.LEFT, "")]
        public List<XVPOItemLinker> POItemLinkers { get; private set; }

        [XForeignKey("VPOItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[InvoiceItem]|ID", eXReadOption.NONE_UseWithCare,
            eXJoinType.LEFT, "")]
        public List<XVPOItemLinker> POItemLinkers1 { get; private set; }

        [XForeignKey("VPOItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[InvoiceItem]|ID", eXReadOption.NONE_UseWithCare,
            eXJoinType.LEFT, "")]
        public List<XVPOItemLinker> POItemLinkers2 { get; private set; }

        private decimal? _TotalNativeCurrency;
        private bool TotalNativeCurrency_CACHED = false;
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Total", GarroraReportOptions.eDisplayFormat.Money,
            GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "Total", "DefaultCurrency")]
        [XPropertyDependency("Invoice", "ExchangeRate", "Currency")]
        public decimal TotalNativeCurrency
        {
            get
            {
                if (!TotalNativeCurrency_CACHED)
                {
                    // Converts Total from the invoice currency to the default currency under the
                    // same conditions as DRCAmountNativeCurrency. Otherwise it reports Total as it
                    // stands. Unlike the reverse-charge figure, zero stays 0.
                    if (Invoice != null && Invoice.Currency != null &&
                        DefaultCurrency != null &&
                        Invoice.ExchangeRate != 0)
                    {
                        _TotalNativeCurrency =
                            Utils.ConvertBetweenExchangeRates(Total,
                                                              Invoice.Currency.ID,
                                                              Invoice.ExchangeRate,
                                                              DefaultCurrency.ID,
                                                              DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalNativeCurrency = Total;
                    }
                    TotalNativeCurrency_CACHED = true;
                }
                // The cached value is assigned on every first read, so this returns the computed
                // figure.
                return _TotalNativeCurrency ?? 0;
            }
        }

        private decimal? _SellEachNativeCurrency;
        private bool SellEachNativeCurrency_CACHED = false;
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Sell Each (Native Currency)", GarroraReportOptions.eDisplayFormat.Money,
            GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "SellEachPrice", "DefaultCurrency")]
        [XPropertyDependency("Invoice", "ExchangeRate", "Currency")]
        public decimal SellEachNativeCurrency
        {
            get
            {
                if (!SellEachNativeCurrency_CACHED)
                {
                    // Converts the unrounded per-unit SellEachPrice the same way
                    // TotalNativeCurrency converts Total, with the same fallback to the
                    // unconverted price.
                    if (Invoice != null && Invoice.Currency != null &&
                        DefaultCurrency != null &&
                        Invoice.ExchangeRate != 0)
                    {
                        _SellEachNativeCurrency =
                            Utils.ConvertBetweenExchangeRates(SellEachPrice,
                                                              Invoice.Currency.ID,
                                                              Invoice.ExchangeRate,
                                                              DefaultCurrency.ID,
                                                              DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _SellEachNativeCurrency = SellEachPrice;
                    }
                    SellEachNativeCurrency_CACHED = true;
                }
                return _SellEachNativeCurrency ?? 0;
            }
        }

        private decimal? _CostTotalNativeCurrency;
        private bool CostTotalNativeCurrency_CACHED = false;
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Cost Total", GarroraReportOptions.eDisplayFormat.Money,
            GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "CostTotal", "DefaultCurrency")]
        [XPropertyDependency("Invoice", "ExchangeRate", "Currency")]
        public decimal CostTotalNativeCurrency
        {
            get
            {
                if (!CostTotalNativeCurrency_CACHED)
                {
                    // Converts CostTotal from the invoice currency to the default currency. On the
                    // purchase-order path this reverses the default-to-invoice conversion done in
                    // CalcPOItemsInInvoiceCurrency.
                    if (Invoice != null && Invoice.Currency != null &&
                        DefaultCurrency != null &&
                        Invoice.ExchangeRate != 0)
                    {
                        _CostTotalNativeCurrency =
                            Utils.ConvertBetweenExchangeRates(CostTotal,
                                                              Invoice.Currency.ID,
                                                              Invoice.ExchangeRate,
                                                              DefaultCurrency.ID,
                                                              DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        // Without both currencies and a non-zero invoice rate, CostTotal is
                        // reported unconverted.
                        _CostTotalNativeCurrency = CostTotal;
                    }
                    CostTotalNativeCurrency_CACHED = true;
                }
                return _CostTotalNativeCurrency ?? 0;
            }
        }

        [XPropertyDependency("Invoice", "AccountManager")]
        [GarroraReportOptions(true, false, "Account Manager")]
        [XGroupable]
        public string AccountManager { get { return Invoice != null ? Invoice.AccountManager : string.Empty; } }

        [XPropertyDependency("Invoice", "CompanyAccountsDepartment")]
        [GarroraReportOptions(true, false, "Customer Accounts Department")]
        [XGroupable]
        public int? CompanyAccountsDepartment
        {
            get
            {
                // Already nullable on the invoice, so no cast is needed for the conditional.
                return Invoice != null ? Invoice.CompanyAccountsDepartment : null;
            }
        }

        [XPropertyDependency("Invoice", "CompanyAccountCode")]
        [GarroraReportOptions(true, false, "Customer Account Code")]
        public string CompanyAccountCode
        {
            get { return Invoice != null ? Invoice.CompanyAccountCode : string.Empty; }
        }

        [XPropertyDependency("Invoice", "CompanyName")]
        [GarroraReportOptions(true, true, "Customer")]
        [XGroupable]
        public string CompanyName { get { return Invoice != null ? Invoice.CompanyName : string.Empty; } }

        [XPropertyDependency("Invoice", "CompanyID")]
        public int? CompanyID { get { return Invoice != null ? (int?)Invoice.CompanyID : null; } }

        [XPropertyDependency("Invoice", "CompanyInvoiceContactName")]
        [GarroraReportOptions(true, false, "Customer Invoice Contact")]
        [XGroupable]
        public string CompanyInvoiceContact
        {
            get { return Invoice != null ? Invoice.CompanyInvoiceContactName : string.Empty; }
        }

        [XPropertyDependency("Invoice", "CompanyInvoiceContactTelephoneNumber")]
        [GarroraReportOptions(true, false, "Customer Invoice Contact Tel No")]
        [XGroupable]
        public string CompanyInvoiceContactTelNo
        {
            get { return Invoice != null ? Invoice.CompanyInvoiceContactTelephoneNumber : string.Empty; }
        }

        [XPropertyDependency("Invoice", "CompanyInvoiceContactEmail")]
        [GarroraReportOptions(true, false, "Customer Invoice Contact Email")]
        [XGroupable]
        public string CompanyInvoiceContactEmail
        {
            get { return Invoice != null ? Invoice.CompanyInvoiceContactEmail : string.Empty; }
        }

        [XPropertyDependency("Invoice", "CompanyMainContactName")]
        [GarroraReportOptions(true, false, "Customer Main Contact")]
        [XGroupable]
        public string CompanyMainContact { get { return Invoice != null ? Invoice.CompanyMainContactName : string.Empty; } }

        [XPropertyDependency("Invoice", "CompanyMainContactTelephoneNumber")]
        [GarroraReportOptions(true, false, "Customer Main Contact Tel No")]
        [XGroupable]
        public string CompanyMainContactTelNo
        {
            get { return Invoice != null ? Invoice.CompanyMainContactTelephoneNumber : string.Empty; }
        }

        [XPropertyDependency("Invoice", "CompanyMainContactEmail")]
        [GarroraReportOptions(true, false, "Customer Main Contact Email")]
        [XGroupable]
        public string CompanyMainContactEmail { get { return Invoice != null ? Invoice.CompanyMainContactEmail : string.Empty; } }

        [GarroraReportOptions(true, true, "Cust Ref")]
        [XGroupable]
        [XPropertyDependency("Invoice", "OrderReference")]
        public string OrderReference
        {
            get { return Invoice != null ? Invoice.OrderReference : string.Empty; }
        }

        [GarroraReportOptions(true, true, "Our Ref")]
        [XGroupable]
        [XPropertyDependency("Invoice", "InvoiceReference")]
        public string InvoiceReference
        {
            get { return Invoice != null ? Invoice.InvoiceReference : string.Empty; }
        }

        [XPropertyDependency("Invoice", "InvoiceCategoryString")]
        [GarroraReportOptions(true, false, "Invoice Category")]
        public string InvoiceCategory
        {
            get { return Invoice != null ? Invoice.InvoiceCategoryString : string.Empty; }
        }

        [GarroraReportOptions(true, false, "Delivery Address")]
        [XPropertyDependency("Invoice", "DeliveryAddressTextOneLine")]
        public string InvoiceDeliveryAddress
        {
            get { return Invoice != null ? Invoice.DeliveryAddressTextOneLine : string.Empty; }
        }

        [GarroraReportOptions(true, false, "Delivery Address Desc")]
        [XPropertyDependency("Invoice", "DeliveryAddressDescription")]
        public string InvoiceDeliveryAddressDesc
        {
            get { return Invoice != null ? Invoice.DeliveryAddressDescription : string.Empty; }
        }

        [GarroraReportOptions(true, false, "Address")]
        [XPropertyDependency("Invoice", "AddressTextOneLine")]
        public string InvoiceAddress
        {
            get { return Invoice != null ? Invoice.AddressTextOneLine : string.Empty; }
        }

        [GarroraReportOptions(true, false, "Address Desc")]
        [XPropertyDependency("Invoice", "AddressDescription")]
        public string InvoiceAddressDesc
        {
            get { return Invoice != null ? Invoice.AddressDescription : string.Empty; }
        }

        [XPropertyDependency("Invoice", "InvoiceDate")]
        [GarroraReportOptions(true, true, "Invoice Date")]
        [XGroupable]
        public DateTime? InvoiceDate { get { return Invoice != null ? Invoice.InvoiceDate : null; } }

        [GarroraReportOptions(true, false, "Financial Year")]
        [XPropertyDependency("Invoice", "FinancialYear")]
        public string FinancialYear { get { return Invoice != null ? Invoice.FinancialYear : string.Empty; } }

        [XPropertyDependency("Invoice", "InvoiceNumber")]
        [GarroraReportOptions(true, true, "Invoice No")]
        public int? InvoiceNumber { get { return Invoice != null ? (int?)Invoice.InvoiceNumber : null; } }

        /// <summary>
        /// Loaded directly from the InvoiceID column, so it is set even when the joined Invoice
        /// object is null.
        /// </summary>
        [XField("InvoiceID")]
        public int? InvoiceID { get; private set; }

        [XPropertyDependency("Invoice", "FullInvoiceNumber")]
        [GarroraReportOptions(true, false, "Prefixed Invoice No")]
        public string FullInvoiceNumber { get { return Invoice != null ? Invoice.FullInvoiceNumber : string.Empty; } }

        [GarroraReportOptions(true, false, "Commission Rate", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", "CommissionRate")]
        public decimal CommissionRateForDisplay
        {
            // Stored as a whole percentage, so 5 is shown as 0.05.
            get { return CommissionRate / 100.0M; }
        }

        [XField("CommissionRate")]
        public decimal CommissionRate { get; private set; }

        [XGroupable]
        [GarroraReportOptions(true, false, "Nominal Code")]
        [XField("SageNominalCode2")]
        public string SageNominalCode { get; private set; }

        [XGroupable]
        [GarroraReportOptions(true, false, "Sage 200 Cost Centre")]
        [XField("Sage200CostCentre")]
        public string Sage200CostCentre { get; private set; }

        [XGroupable]
        [GarroraReportOptions(true, false, "Sage 200 Dept")]
        [XField("Sage200Dept")]
        public string Sage200Dept { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each name given here matches the XForeignKey-decorated property of the same name.
            // This step fills Invoice, ProductAllocation and the three linker lists that the
            // cached getters read.
            ReadSingleton<XInvoiceItem, XProductAllocation>(path, stuff, "ProductAllocation", true);
            ReadSingleton<XInvoiceItem, XInvoice>(path, stuff, "Invoice", true);
            // All three linker lists are read, whatever the database type. EffectivePOItemLinkers
            // merges them afterwards.
            ReadList<XInvoiceItem, XVPOItemLinker>(path, stuff, "POItemLinkers", true);
            ReadList<XInvoiceItem, XVPOItemLinker>(path, stuff, "POItemLinkers1", true);
            ReadList<XInvoiceItem, XVPOItemLinker>(path, stuff, "POItemLinkers2", true);
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only fields outside the base class's set arrive here. Any field not in the list
            // keeps its default, such as 0, false or null. For example, a missing UnitOfSale stays
            // 0 and is treated as 1 by Total and CostTotal.
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                // Matches on column names, not property names. A column with no case here is
                // ignored without error.
                switch (item.FieldName)
                {
                    case "ItemDate":
                        // Each assignment passes the property's current value together with the
                        // reader value at the field's ordinal. The property is set to whatever
                        // XAssignValue returns.
                        ItemDate = XAssignValue(ItemDate, dr[item.Ordinal]);
                        break;
                    case "CostFromPOItem":
                        CostFromPOItem = XAssignValue(CostFromPOItem, dr[item.Ordinal]);
                        break;
                    case "Quantity":
                        Quantity = XAssignValue(Quantity, dr[item.Ordinal]);
                        break;
                    case "UnitOfSale":
                        UnitOfSale = XAssignValue(UnitOfSale, dr[item.Ordinal]);
                        break;
                    case "CostEach":
                        CostEach = XAssignValue(CostEach, dr[item.Ordinal]);
                        break;
                    case "GroupID":
                        GroupID = XAssignValue(GroupID, dr[item.Ordinal]);
                        break;
                    case "PartReference":
                        PartReference = XAssignValue(PartReference, dr[item.Ordinal]);
                        break;
                    case "Price":
                        Price = XAssignValue(Price, dr[item.Ordinal]);
                        break;
                    case "Markup":
                        Markup = XAssignValue(Markup, dr[item.Ordinal]);
                        break;
                    case "CommissionRate":
                        CommissionRate = XAssignValue(CommissionRate, dr[item.Ordinal]);
                        break;
                    case "Description_PlainText":
                        Description_PlainText = XAssignValue(Description_PlainText, dr[item.Ordinal]);
                        break;
                    case "SageNominalCode2":
                        // The SageNominalCode2 column fills the SageNominalCode property.
                        SageNominalCode = XAssignValue(SageNominalCode, dr[item.Ordinal]);
                        break;
                    case "Sage200CostCentre":
                        Sage200CostCentre = XAssignValue(Sage200CostCentre, dr[item.Ordinal]);
                        break;
                    case "Sage200Dept":
                        Sage200Dept = XAssignValue(Sage200Dept, dr[item.Ordinal]);
                        break;
                    case "TaxRate":
                        TaxRate = XAssignValue(TaxRate, dr[item.Ordinal]);
                        break;
                    case "AccountsDepartment":
                        AccountsDepartment = XAssignValue(AccountsDepartment, dr[item.Ordinal]);
                        break;
                    case "InvoiceID":
                        // This sets only the key. The Invoice object itself is attached separately
                        // by BuildResultSpecific.
                        InvoiceID = XAssignValue(InvoiceID, dr[item.Ordinal]);
                        break;
                    case "DRCRate":
                        // DRCRate and DRCAmount feed DRCRateForDisplay and
                        // DRCAmountNativeCurrency, which turn zero values into null.
                        DRCRate = XAssignValue(DRCRate, dr[item.Ordinal]);
                        break;
                    case "DRCAmount":
                        DRCAmount = XAssignValue(DRCAmount, dr[item.Ordinal]);
                        break;
                }
            }
        }
    }
}
