/*
 * Holds one credit line as a read-only reporting row, built from one database row plus joined
 * ProductAllocation and Credit records. LoadDataSpecific copies the row's own columns into
 * private-set properties by field name, and BuildResultSpecific attaches the two related objects.
 * Derived getters then compute quantities, line totals, formatted and native-currency prices, and
 * pass-through fields read from the Credit. Each XPropertyDependency attribute lists the inputs
 * its getter reads, on this row ("this") or on a related object. Several getters cache their first
 * result in a flag/value field pair, so Credit, the group data and DefaultCurrency must be loaded
 * before the first read.
 */
using static Garrora.ReportClasses.PropertyContainer;
using Garrora.Search;
using Garrora.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XCreditItem : XBase
    {
        #region Methods
        /// <summary>
        /// The table name is looked up from the metadata for TCreditItem, not from this class.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TCreditItem)].DatabaseTable; } }
        public override TSearch GetSearchObject() { return new TCreditItemSearch(); }
        public override string GetSearchIDFieldName { get { return "Item ID|(string)|CreditItem|ID"; } }//This must match what is returned by the normal Search Procedure
        #endregion
        #region XPropertys
        #region Company
        /// <summary>
        /// Returns null when no Credit was joined; otherwise it hands back the Credit's own company
        /// container.
        /// </summary>
        [Garrora.Data.X.XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Credit", new string[] { "CompanyClassificationContainer" })]
        public TClassificationContainer InvoiceCompanyClassificationContainer { get { return Credit == null ? null : Credit.CompanyClassificationContainer; } }
        #endregion
        #region Quantity
        [GarroraReportOptions(true, true, "Qty")]
        [Garrora.Data.X.XAggregateFuntion(new eAggregateFunctionType[] { eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM })]
        [XPropertyDependency("this", new string[] { "Quantity" })]
        [XPropertyDependency("ProductAllocation", new string[] { "Quantity" })]
        public decimal EffectiveQuantity
        {
            get
            {
                // When an allocation is joined, its Quantity wins even if it is zero; the row's
                // own Quantity is used only when there is no allocation.
                if (ProductAllocation == null)
                {
                    return Quantity;
                }
                else
                {
                    return ProductAllocation.Quantity;
                }
            }
        }
        #endregion
        #region PartReference
        [Garrora.Data.X.XField("PartReference")]
        [GarroraReportOptions(true, true, "Part Ref")]
        [XGroupable]
        public string PartReference { get; private set; }
        #endregion
        #region Total
        [XPropertyDependency("this", new string[] { "Quantity", "UnitOfSale", "Price", "Markup", "ItemGroupQty" })]
        public decimal Total
        {
            get
            {
                // A UnitOfSale of zero is treated as 1 so the division cannot fail. The division
                // happens before the multiplication by Price, so an uneven split such as 1/3 is
                // carried as a long decimal. Example: Quantity 10, UnitOfSale 5, Price 3 gives 10
                // / 5 * 3 = 6.
                decimal total = Quantity / (UnitOfSale == 0 ? 1 : UnitOfSale) * Price;
                // Markup is a whole-number percentage, so a Markup of 20 on a total of 6 adds 6 /
                // 100 * 20 = 1.2.
                decimal markup = (total / 100) * Markup;
                // The marked-up line total is rounded to 2 places before any group multiplier is
                // applied. Continuing the example, 6 + 1.2 rounds to 7.20.
                total = Rounding.Round(total + markup, 2);
                // ItemGroupQty is null when the row has no matching group on the Credit, and the
                // rounded line total is then returned as it stands.
                if (ItemGroupQty != null)
                {
                    // The group quantity scales the already rounded line total. With a group
                    // quantity of 2, 7.20 becomes 14.40 before this second rounding.
                    return Rounding.Round(total * ItemGroupQty.Value);
                }
                return total;
            }
        }
        #endregion
        #region AccountsDepartment
        [GarroraReportOptions(true, false, "Accounts Department")]
        [XGroupable]
        [Garrora.Data.X.XField("AccountsDepartment")]
        public int AccountsDepartment { get; private set; }
        #endregion
        #region GroupID
        [Garrora.Data.X.XField("GroupID")]
        public int GroupID { get; private set; }
        #endregion
        #region PriceFormatted
        /// <summary>
        /// Shows the raw unit Price, without markup, in the Credit's currency display format.
        /// </summary>
        [GarroraReportOptions(true, false, "Price Each (before markup)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Credit", new string[] { "Currency" })]
        [XPropertyDependency("this", new string[] { "Price" })]
        public string PriceFormatted { get { return Credit != null && Credit.Currency != null ? Price.ToString(Credit.Currency.DisplayFormat) : Price.ToString(); } }
        #endregion
        #region Price
        [Garrora.Data.X.XField("Price")]
        public decimal Price { get; private set; }
        #endregion
        #region SellEachPriceFormatted
        /// <summary>
        /// Same formatting rule as PriceFormatted, but applied to the marked-up unit price.
        /// </summary>
        [GarroraReportOptions(true, false, "Price Each", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("Credit", new string[] { "Currency" })]
        [XPropertyDependency("this", new string[] { "SellEachPrice" })]
        public string SellEachPriceFormatted { get { return Credit != null && Credit.Currency != null ? SellEachPrice.ToString(Credit.Currency.DisplayFormat) : SellEachPrice.ToString(); } }
        #endregion
        #region SellEachPrice
        /// <summary>
        /// Unlike Total, this value is not rounded and ignores quantity, unit of sale and group
        /// quantity. For example, Price 50 with Markup 10 gives 50 + 50 * 10 / 100 = 55.
        /// </summary>
        [XPropertyDependency("this", new string[] { "Price", "Markup" })]
        public decimal SellEachPrice { get { return Price + (Price * Markup / 100); } }
        #endregion
        #region Markup
        /// <summary>
        /// Markup is stored as a whole-number percentage, so it is divided by 100 for the percent
        /// display format. A stored 15 becomes 0.15, shown as 15%.
        /// </summary>
        [GarroraReportOptions(true, false, "Markup", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", new string[] { "Markup" })]
        public decimal MarkupForDisplay { get { return Markup / 100; } }
        [Garrora.Data.X.XField("Markup")]
        public decimal Markup { get; private set; }
        #endregion
        #region ProductCategory
        /// <summary>
        /// This getter and the other Product* getters below return an empty string, not null, when
        /// no allocation was joined.
        /// </summary>
        [GarroraReportOptions(true, false, "Product Category")]
        [XPropertyDependency("ProductAllocation", new string[] { "ProductCategory" })]
        [XGroupable]
        public string ProductCategory { get { return ProductAllocation == null ? string.Empty : ProductAllocation.ProductCategory; } }
        #endregion
        #region ProductCode
        [GarroraReportOptions(true, false, "Product Code")]
        [XPropertyDependency("ProductAllocation", new string[] { "ProductCode" })]
        [XGroupable]
        public string ProductCode { get { return ProductAllocation == null ? string.Empty : ProductAllocation.ProductCode; } }
        #endregion
        #region ProductDescription
        [GarroraReportOptions(true, false, "Product Desc")]
        [XPropertyDependency("ProductAllocation", new string[] { "ProductDescription" })]
        [XGroupable]
        public string ProductDescription { get { return ProductAllocation == null ? string.Empty : ProductAllocation.ProductDescription; } }
        #endregion
        #region ProductWeight
        [GarroraReportOptions(true, false, "Product Weight")]
        [XPropertyDependency("ProductAllocation", new string[] { "ProductWeight" })]
        public string ProductWeight { get { return ProductAllocation == null ? string.Empty : ProductAllocation.ProductWeight; } }
        #endregion
        #region ProductPackageDescription
        [GarroraReportOptions(true, false, "Package Description")]
        [XPropertyDependency("ProductAllocation", new string[] { "ProductPackageDescription" })]
        public string ProductPackageDescription { get { return ProductAllocation == null ? string.Empty : ProductAllocation.ProductPackageDescription; } }
        #endregion
        #region ProductAllocation
        /// <summary>
        /// The allocation is joined with a left join, so a credit line may have none. The Product*
        /// and quantity getters handle that by checking for null.
        /// </summary>
        [Garrora.Data.X.XForeignKey("ProductAllocation", "ID", "ProductAllocationID", eXReadOption.Active, eXJoinType.LEFT)]
        public XProductAllocation ProductAllocation { get; private set; }
        #endregion
        #region ProductAllocationQuantity
        /// <summary>
        /// Gives null rather than zero when there is no allocation, so a missing allocation can be
        /// told apart from an allocated quantity of zero. EffectiveQuantity instead falls back to
        /// Quantity.
        /// </summary>
        [XPropertyDependency("ProductAllocation", new string[] { "Quantity" })]
        public decimal? ProductAllocationQuantity { get { return ProductAllocation == null ? default(decimal?) : ProductAllocation.Quantity; } }
        #endregion
        #region Credit
        /// <summary>
        /// The Credit is joined with a left join and may be null. Every getter that reads from it
        /// checks for null first.
        /// </summary>
        [Garrora.Data.X.XForeignKey("Credit", "ID", "CreditID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public XCredit Credit { get; private set; }
        #endregion
        #region DefaultCurrency
        /// <summary>
        /// This is the target currency for the three native-currency getters. If it is absent,
        /// those getters return the unconverted amounts.
        /// </summary>
        [Garrora.Data.X.XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }
        #endregion
        #region ItemGroupQty
        /// <summary>
        /// Set on the first read of ItemGroupQty and never cleared, so later changes to Credit or
        /// GroupID are not picked up.
        /// </summary>
        private bool ItemGroupQty_CACHED;
        private decimal? _ItemGroupQty;
        [XPropertyDependency("this", new string[] { "GroupID" })]
        [XPropertyDependency("Credit", new string[] { "ItemGroups_Qty" })]
        public decimal? ItemGroupQty
        {
            get
            {
                if (!ItemGroupQty_CACHED)
                {
                    _ItemGroupQty = null;
                    // The Credit's item groups are searched in order for the first one whose ID
                    // equals this row's GroupID. A missing Credit, a missing list or no match all
                    // leave group as null.
                    XItemGroup group = Credit == null || Credit.ItemGroups == null ? null : Credit.ItemGroups.Find(new Predicate<XItemGroup>(o => o.ID == GroupID));
                    // A missing group yields null, not zero, which is how Total knows to skip the
                    // group multiplier.
                    _ItemGroupQty = group == null ? (decimal?)null : group.Qty;
                    ItemGroupQty_CACHED = true;
                }
                return _ItemGroupQty;
            }
        }
        #endregion
        #region ItemGroupDesc
        /// <summary>
        /// Caching works as for ItemGroupQty: the first computed value sticks for the life of the
        /// object.
        /// </summary>
        private bool ItemGroupDesc_CACHED;
        private string _ItemGroupDesc;
        [XPropertyDependency("this", new string[] { "GroupID" })]
        [XPropertyDependency("Credit", new string[] { "ItemGroups_Desc" })]
        [GarroraReportOptions(true, false, "Group")]
        [XGroupable]
        public string ItemGroupDesc
        {
            get
            {
                if (!ItemGroupDesc_CACHED)
                {
                    _ItemGroupDesc = null;
                    // Uses the same GroupID lookup as ItemGroupQty, repeated here so each property
                    // can be cached on its own.
                    XItemGroup group = Credit == null || Credit.ItemGroups == null ? null : Credit.ItemGroups.Find(new Predicate<XItemGroup>(o => o.ID == GroupID));
                    // A missing group yields an empty string rather than null, so grouping on this
                    // column puts ungrouped lines under a blank key.
                    _ItemGroupDesc = group == null ? string.Empty : group.Description;
                    ItemGroupDesc_CACHED = true;
                }
                return _ItemGroupDesc;
            }
        }
        #endregion
        #region Total NativeCurrency
        [Garrora.Data.X.XAggregateFuntion(new eAggregateFunctionType[] { eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM })]
        [GarroraReportOptions(true, false, "Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "Total", "DefaultCurrency" })]
        [XPropertyDependency("Credit", new string[] { "ExchangeRate", "Currency" })]
        public decimal TotalNativeCurrency
        {
            get
            {
                // The converted value is computed once and reused. Any input that changes after
                // the first read is ignored.
                if (!TotalNativeCurrency_CACHED)
                {
                    // Conversion needs the Credit's currency, a default currency and a non-zero
                    // Credit exchange rate. A zero rate counts as unknown, and the Total is then
                    // passed through unconverted, still in the Credit's own currency.
                    if (Credit != null && Credit.Currency != null && DefaultCurrency != null && Credit.ExchangeRate != decimal.Zero)
                    {
                        // The line total, including markup and group quantity, is converted using
                        // both currency IDs and both exchange rates.
                        _TotalNativeCurrency = Utils.ConvertBetweenExchangeRates(Total, Credit.Currency.ID, Credit.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _TotalNativeCurrency = Total;
                    }
                    TotalNativeCurrency_CACHED = true;
                }
                return _TotalNativeCurrency;
            }
        }
        /// <summary>
        /// These cache fields start as false and zero, so the first read of TotalNativeCurrency
        /// always computes.
        /// </summary>
        private bool TotalNativeCurrency_CACHED;
        private decimal _TotalNativeCurrency;
        #endregion
        #region SellEachNativeCurrency
        [Garrora.Data.X.XAggregateFuntion(new eAggregateFunctionType[] { eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM })]
        [GarroraReportOptions(true, false, "Sell Each (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "SellEachPrice", "DefaultCurrency" })]
        [XPropertyDependency("Credit", new string[] { "ExchangeRate", "Currency" })]
        public decimal SellEachNativeCurrency
        {
            get
            {
                // Caching and fallback work as in TotalNativeCurrency, but the per-unit
                // SellEachPrice is converted. Quantity, unit of sale and group quantity do not
                // affect this value.
                if (!SellEachNativeCurrency_CACHED)
                {
                    if (Credit != null && Credit.Currency != null && DefaultCurrency != null && Credit.ExchangeRate != decimal.Zero)
                    {
                        // If any of the conditions above fails, the unconverted SellEachPrice is
                        // used instead.
                        _SellEachNativeCurrency = Utils.ConvertBetweenExchangeRates(SellEachPrice, Credit.Currency.ID, Credit.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _SellEachNativeCurrency = SellEachPrice;
                    }
                    SellEachNativeCurrency_CACHED = true;
                }
                return _SellEachNativeCurrency;
            }
        }
        private bool SellEachNativeCurrency_CACHED;
        private decimal _SellEachNativeCurrency;
        #endregion
        #region UnitOfSale
        /// <summary>
        /// This column is an integer. Total treats a zero here as 1.
        /// </summary>
        [Garrora.Data.X.XField("UnitOfSale")]
        [GarroraReportOptions(true, false, "Unit Of Sale")]
        public int UnitOfSale { get; private set; }
        #endregion
        #region Quantity
        [Garrora.Data.X.XField("Quantity")]
        public decimal Quantity { get; private set; }
        #endregion
        #region CostFromPOItem
        [Garrora.Data.X.XField("CostFromPOItem")]
        public bool CostFromPOItem { get; private set; }
        #endregion
        #region TaxRate
        /// <summary>
        /// TaxRate is a whole-number percentage; dividing by 100 lets a stored 20 display as 20%.
        /// </summary>
        [GarroraReportOptions(true, false, "Tax Rate", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", new string[] { "TaxRate" })]
        public decimal TaxRateForDisplay { get { return TaxRate / 100; } }
        [Garrora.Data.X.XField("TaxRate")]
        public decimal TaxRate { get; private set; }
        #endregion
        #region DRCRate
        /// <summary>
        /// Zero or negative rates give null, so rows without a reverse charge show no rate at all.
        /// A stored 5 gives 0.05.
        /// </summary>
        [GarroraReportOptions(true, false, "Domestic Reverse Charge Rate", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("this", new string[] { "DRCRate" })]
        public decimal? DRCRateForDisplay { get { return DRCRate > 0 ? (DRCRate / 100) : (decimal?)null; } }
        [Garrora.Data.X.XField("DRCRate")]
        public decimal DRCRate { get; private set; }
        #endregion
        #region DRCAmount -- convenience property for value in customer's currency
        /// <summary>
        /// This amount is held in the Credit's currency. DRCAmountNativeCurrency converts it.
        /// </summary>
        [Garrora.Data.X.XField("DRCAmount")]
        public decimal DRCAmount { get; private set; }
        #endregion
        #region DRCAmountNativeCurrency -- the calculated value in the native currency for reporting purposes
        [Garrora.Data.X.XAggregateFuntion(new eAggregateFunctionType[] { eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM })]
        [GarroraReportOptions(true, false, "Domestic Reverse Charge", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DRCAmount", "DefaultCurrency" })]
        [XPropertyDependency("Credit", new string[] { "ExchangeRate", "Currency" })]
        public decimal? DRCAmountNativeCurrency
        {
            get
            {
                // Computed once like the other native-currency getters. It uses the same
                // conditions, and an exchange rate of zero again means no conversion.
                if (!DRCAmountNativeCurrency_CACHED)
                {
                    if (Credit != null && Credit.Currency != null && DefaultCurrency != null && Credit.ExchangeRate != 0)
                    {
                        _DRCAmountNativeCurrency = Utils.ConvertBetweenExchangeRates(DRCAmount, Credit.Currency.ID, Credit.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        _DRCAmountNativeCurrency = DRCAmount;
                    }
                    // A zero result, whether converted or not, is turned into null to match
                    // DRCRateForDisplay, which is null when there is no positive rate. Null is
                    // cached as well, so the check is not repeated.
                    if (_DRCAmountNativeCurrency == 0M)
                    {
                        _DRCAmountNativeCurrency = null;
                    }
                    DRCAmountNativeCurrency_CACHED = true;
                }
                return _DRCAmountNativeCurrency;
            }
        }
        private bool DRCAmountNativeCurrency_CACHED;
        private decimal? _DRCAmountNativeCurrency;

        #endregion

        #region Description_PlainText
        /// <summary>
        /// Filled from the Description_PlainText column by LoadDataSpecific.
        /// </summary>
        [Garrora.Data.X.XField("Description_PlainText")]
        [GarroraReportOptions(true, true, "Description")]
        public string Description_PlainText { get; private set; }
        #endregion
        #region OrderReference
        /// <summary>
        /// This getter and the other Credit pass-through strings below return an empty string, not
        /// null, when no Credit was joined.
        /// </summary>
        [GarroraReportOptions(true, true, "Cust Ref")]
        [XGroupable]
        [XPropertyDependency("Credit", new string[] { "OrderReference" })]
        public string OrderReference { get { return Credit == null ? string.Empty : Credit.OrderReference; } }
        #endregion
        #region InvoiceReference
        [GarroraReportOptions(true, true, "Our Ref")]
        [XGroupable]
        [XPropertyDependency("Credit", new string[] { "InvoiceReference" })]
        public string InvoiceReference { get { return Credit == null ? string.Empty : Credit.InvoiceReference; } }
        #endregion
        #region AccountManager
        [XPropertyDependency("Credit", new string[] { "AccountManager" })]
        [GarroraReportOptions(true, false, "Account Manager")]
        [XGroupable]
        public string AccountManager { get { return Credit == null ? string.Empty : Credit.AccountManager; } }
        #endregion
        #region CompanyAccountsDepartment
        /// <summary>
        /// Unlike the string pass-throughs, this returns null when there is no Credit.
        /// </summary>
        [XPropertyDependency("Credit", new string[] { "CompanyAccountsDepartment" })]
        [GarroraReportOptions(true, false, "Accounts Department")]
        [XGroupable]
        public int? CompanyAccountsDepartment { get { return Credit == null ? default(int?) : Credit.CompanyAccountsDepartment; } }
        #endregion
        #region CompanyAccountCode
        [XPropertyDependency("Credit", new string[] { "CompanyAccountCode" })]
        [GarroraReportOptions(true, false, "Customer Account Code")]
        public string CompanyAccountCode { get { return Credit == null ? string.Empty : Credit.CompanyAccountCode; } }
        #endregion
        #region CompanyName
        [XPropertyDependency("Credit", new string[] { "CompanyName" })]
        [GarroraReportOptions(true, true, "Customer")]
        [XGroupable]
        public string CompanyName { get { return Credit == null ? string.Empty : Credit.CompanyName; } }
        #endregion
        #region CompanyInvoiceContact
        [XPropertyDependency("Credit", new string[] { "CompanyInvoiceContactName" })]
        [GarroraReportOptions(true, false, "Customer Invoice Contact")]
        [XGroupable]
        public string CompanyInvoiceContact { get { return Credit == null ? string.Empty : Credit.CompanyInvoiceContactName; } }
        #endregion
        #region CompanyInvoiceContactTel
        [XPropertyDependency("Credit", new string[] { "CompanyInvoiceContactTelephoneNumber" })]
        [GarroraReportOptions(true, false, "Customer Invoice Contact Tel No")]
        [XGroupable]
        public string CompanyInvoiceContactTelNo { get { return Credit == null ? string.Empty : Credit.CompanyInvoiceContactTelephoneNumber; } }
        #endregion
        #region CompanyInvoiceContactEmail
        [XPropertyDependency("Credit", new string[] { "CompanyInvoiceContactEmail" })]
        [GarroraReportOptions(true, false, "Customer Invoice Contact Email")]
        [XGroupable]
        public string CompanyInvoiceContactEmail { get { return Credit == null ? string.Empty : Credit.CompanyInvoiceContactEmail; } }
        #endregion
        #region CompanyMainContact
        [XPropertyDependency("Credit", new string[] { "CompanyMainContactName" })]
        [GarroraReportOptions(true, false, "Customer Main Contact")]
        [XGroupable]
        public string CompanyMainContact { get { return Credit == null ? string.Empty : Credit.CompanyMainContactName; } }
        #endregion
        #region CompanyMainContactTel
        [XPropertyDependency("Credit", new string[] { "CompanyMainContactTelephoneNumber" })]
        [GarroraReportOptions(true, false, "Customer Main Contact Tel No")]
        [XGroupable]
        public string CompanyMainContactTelNo { get { return Credit == null ? string.Empty : Credit.CompanyMainContactTelephoneNumber; } }
        #endregion
        #region CompanyMainContactEmail
        [XPropertyDependency("Credit", new string[] { "CompanyMainContactEmail" })]
        [GarroraReportOptions(true, false, "Customer Main Contact Email")]
        [XGroupable]
        public string CompanyMainContactEmail { get { return Credit == null ? string.Empty : Credit.CompanyMainContactEmail; } }
        #endregion
        #region CreditCategory
        [XPropertyDependency("Credit", new string[] { "InvoiceCategoryString" })]
        [GarroraReportOptions(true, false, "Credit Category")]
        [XGroupable]
        public string CreditCategory { get { return Credit == null ? string.Empty : Credit.InvoiceCategoryString; } }
        #endregion
        #region CreditDeliveryAddress
        [GarroraReportOptions(true, false, "Delivery Address")]
        [XPropertyDependency("Credit", new string[] { "DeliveryAddressTextOneLine" })]
        public string CreditDeliveryAddress { get { return Credit == null ? string.Empty : Credit.DeliveryAddressTextOneLine; } }
        #endregion
        #region CreditDeliveryAddressDesc
        [GarroraReportOptions(true, false, "Delivery Address Desc")]
        [XPropertyDependency("Credit", new string[] { "DeliveryAddressDescription" })]
        public string CreditDeliveryAddressDesc { get { return Credit == null ? string.Empty : Credit.DeliveryAddressDescription; } }
        #endregion
        #region InvoiceAddress
        [GarroraReportOptions(true, false, "Address")]
        [XPropertyDependency("Credit", new string[] { "AddressTextOneLine" })]
        public string InvoiceAddress { get { return Credit == null ? string.Empty : Credit.AddressTextOneLine; } }
        #endregion
        #region InvoiceAddressDesc
        [GarroraReportOptions(true, false, "Address Desc")]
        [XPropertyDependency("Credit", new string[] { "AddressDescription" })]
        public string InvoiceAddressDesc { get { return Credit == null ? string.Empty : Credit.AddressDescription; } }
        #endregion
        #region CreditDate
        /// <summary>
        /// Returns null when there is no Credit.
        /// </summary>
        [XPropertyDependency("Credit", new string[] { "CreditDate" })]
        [GarroraReportOptions(true, true, "Credit Date")]
        [XGroupable]
        public DateTime? CreditDate { get { return Credit == null ? default(DateTime?) : Credit.CreditDate; } }
        #endregion
        #region FinancialYear
        [GarroraReportOptions(true, false, "Financial Year")]
        [XPropertyDependency("Credit", new string[] { "FinancialYear" })]
        public string FinancialYear { get { return Credit == null ? string.Empty : Credit.FinancialYear; } }
        #endregion
        #region CreditNumber
        /// <summary>
        /// Returns null when there is no Credit, as does CreditDate.
        /// </summary>
        [GarroraReportOptions(true, true, "Credit No")]
        [XPropertyDependency("Credit", new string[] { "CreditNumber" })]
        public int? CreditNumber { get { return Credit == null ? (int?)null : Credit.CreditNumber; } }
        #endregion
        #region FullCreditNumber
        [GarroraReportOptions(true, false, "Prefixed Credit No")]
        [XPropertyDependency("Credit", new string[] { "FullCreditNumber" })]
        public string FullCreditNumber { get { return Credit == null ? string.Empty : Credit.FullCreditNumber; } }
        #endregion
        #region SageNominalCode
        /// <summary>
        /// The property and the column have different names. LoadDataSpecific matches on the column
        /// name "SageNominalCode2", not on the property name.
        /// </summary>
        [GarroraReportOptions(true, false, "Nominal Code")]
        [Garrora.Data.X.XField("SageNominalCode2")]
        public string SageNominalCode { get; private set; }
        #endregion
        #region Sage200CostCentre
        [GarroraReportOptions(true, false, "Sage 200 Cost Centre")]
        [XField("Sage200CostCentre")]
        public string Sage200CostCentre { get; private set; }
        #endregion
        #region Sage200Dept
        [GarroraReportOptions(true, false, "Sage 200 Dept")]
        [XField("Sage200Dept")]
        public string Sage200Dept { get; private set; }
        #endregion
        #endregion
        #region BuildResultSpecific
        /// <summary>
        /// Attaches the related records read for this row. The names passed in match the
        /// XForeignKey property names ProductAllocation and Credit, and the ItemGroup and
        /// native-currency getters need these objects to be set before they are first read.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Reads the allocation related to this row, found through the given path.
            ReadSingleton<XCreditItem, XProductAllocation>(path, stuff, "ProductAllocation", true);
            // Reads the Credit related to this row, found through the given path.
            ReadSingleton<XCreditItem, XCredit>(path, stuff, "Credit", true);
        }
        #endregion
        #region LoadDataSpecific
        /// <summary>
        /// Walks the supplied field list and assigns each recognised column, read by its ordinal,
        /// to the property of the same meaning. A column missing from the list leaves its property
        /// at its current value. Because each case writes a different property, the order of the
        /// list does not matter.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            //First we manage the variables from the fieldset - since we are here anyway...
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                    case "Quantity":
                        // Each assignment passes the property's current value together with the
                        // raw reader value to XAssignValue. The same pattern is used for every
                        // case below.
                        Quantity = XAssignValue(Quantity, dr[item.Ordinal]);
                        break;
                    case "UnitOfSale":
                        UnitOfSale = XAssignValue(UnitOfSale, dr[item.Ordinal]);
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
                    case "Description_PlainText":
                        Description_PlainText = XAssignValue(Description_PlainText, dr[item.Ordinal]);
                        break;
                    // The column name differs from the property name here; it maps onto
                    // SageNominalCode.
                    case "SageNominalCode2":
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
                    // DRCRate and DRCAmount feed DRCRateForDisplay and DRCAmountNativeCurrency.
                    case "DRCRate":
                        DRCRate = XAssignValue(DRCRate, dr[item.Ordinal]);
                        break;
                    case "DRCAmount":
                        DRCAmount = XAssignValue(DRCAmount, dr[item.Ordinal]);
                        break;
                    // Any other field name in the list is skipped, so adding a new column needs
                    // its own case here.
                    default:
                        break;
                }
            }
        }

        #endregion
    }
}
