/*
 * Holds one quote line item as a read-only row for lists and reports. LoadDataSpecific copies the
 * item's own columns from a data reader, and BuildResultSpecific attaches the linked quote,
 * engineer contact, product and three invoice-item-linker lists. Most public properties either
 * expose a stored column or pass through a value from Quote, Product or Engineer, giving an empty
 * string or null when that link is missing. Formatted money strings use the quote currency's
 * DisplayFormat when both exist. Several derived values are worked out on first read and then kept
 * behind a private _CACHED flag that nothing in this class clears, so the links must be attached
 * before those values are read.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Core;
using Garrora.Utilities;
using Garrora.ReportClasses;

namespace Garrora.Data.X
{
	public class XQuoteItem : XBase
	{
		/// <summary>
		/// Each backing field is paired with a _CACHED flag. The getter computes the value once,
		/// while the flag is false, then sets the flag. Later reads return the kept value even if
		/// Quote or the linker lists change after that first read.
		/// </summary>
		private decimal? _ItemGroupQty;
		private bool ItemGroupQty_CACHED;
		private string _ItemGroupDesc;
		private bool ItemGroupDesc_CACHED;
		private decimal _Total_NativeCurrency;
		private bool Total_NativeCurrency_CACHED;
		private decimal _CostTotal_NativeCurrency;
		private bool CostTotal_NativeCurrency_CACHED;
		private bool _Invoiced;
		private bool Invoiced_CACHED;
		private string _InvoiceNumbers;
		private bool InvoiceNumbers_CACHED;
		private List<XVInvoiceItemLinker> _EffectiveInvoiceItemLinkers;
		private bool EffectiveInvoiceItemLinkers_CACHED;

		/// <summary>
		/// The table name comes from the metadata entry registered for TQuoteItem, not from an
		/// entry for this class.
		/// </summary>
		protected override string GetDatabaseTableName
		{
			get { return TConst.ObjectMetadata[typeof(TQuoteItem)].DatabaseTable; }
		}
		/// <summary>
		/// Returns a new search object on every call; no instance is shared between callers.
		/// </summary>
		public override Garrora.Search.TSearch GetSearchObject()
		{
			return new Garrora.Search.TQuoteItemSearch();
		}
		[XGroupable]
		[XField("ItemDate")]
		[GarroraReportOptions(true, false, "Item Date")]
		public DateTime? ItemDate { get; private set; }
		/// <summary>
		/// Passes through the quote's classification container, or null when no quote is linked.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.Quote, "Quote")]
		[XPropertyDependency("Quote", new[] { "ClassificationContainer" })]
		public TClassificationContainer QuoteClassificationContainer
		{
			get
			{
					if (Quote != null)
						return Quote.ClassificationContainer;
				return null;
			}
		}
		/// <summary>
		/// Same pattern as the quote container, reading the company container held by the quote.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.Company, "Company")]
		[XPropertyDependency("Quote", new[] { "CompanyClassificationContainer" })]
		public TClassificationContainer QuoteCompanyClassificationContainer
		{
			get
			{
					if (Quote != null)
						return Quote.CompanyClassificationContainer;
				return null;
			}
		}
		/// <summary>
		/// Maps the three stored ItemType codes to display words. Any other code, including null,
		/// falls to the default branch and gives an empty string.
		/// </summary>
		[GarroraReportOptions(true, false, "Item Type")]
		[XPropertyDependency("this", new[] { "ItemType" })]
		[XGroupable]
		public string ItemTypeString
		{
			get
			{
				switch (this.ItemType)
				{
					case "MATERIAL":
						return "Material";
					case "MISC":
						return "Misc";
					case "TIME":
						return "Time";
					default:
						return "";
				}
			}
		}
		[XField("ChargeOutRate_Description")]
		[GarroraReportOptions(true, false, "Chargeout Rate Description")]
		public string ChargeOutRate_Description { get; private set; }

		[XField("CostRate_Description")]
		[GarroraReportOptions(true, false, "Cost Rate Description")]
		public string CostRate_Description { get; private set; }
		[XField("CostEach")]
		public decimal CostEach { get; private set; }
		/// <summary>
		/// Blank for TIME items, the reverse of the two rate columns below, which show only for
		/// TIME items. So each row fills either the per-unit cost or the cost rate, never both.
		/// </summary>
		[GarroraReportOptions(true, false, "Cost Each", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Quote", new[] { "Currency" })]
		[XPropertyDependency("this", new[] { "CostEach", "ItemType" })]
		public string CostEach_Formatted
		{
			get
			{
				if (this.ItemType == "TIME")
					return string.Empty;

					if (this.Quote != null && this.Quote.Currency != null)
						return this.CostEach.ToString(this.Quote.Currency.DisplayFormat);
				return this.CostEach.ToString();
			}
		}
		[XField("CostRate_Rate")]
		public decimal CostRate_Rate { get; private set; }
		[XField("ChargeOutRate_Rate")]
		public decimal ChargeOutRate_Rate { get; private set; }
		/// <summary>
		/// Non-TIME items give an empty string. Without a quote or currency, the value uses plain
		/// decimal ToString, so the number still appears, just without currency formatting.
		/// </summary>
		[GarroraReportOptions(true, false, "Cost Rate", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Quote", new[] { "Currency" })]
		[XPropertyDependency("this", new[] { "CostRate_Rate", "ItemType" })]
		public string CostRate_Rate_Formatted
		{
			get
			{
					if (this.ItemType != "TIME")
						return string.Empty;

					if (this.Quote != null && this.Quote.Currency != null)
						return this.CostRate_Rate.ToString(this.Quote.Currency.DisplayFormat);
					return this.CostRate_Rate.ToString();
			}
		}
		/// <summary>
		/// Uses the same TIME-only rule and fallback formatting as the cost rate, applied to the
		/// charge-out rate.
		/// </summary>
		[GarroraReportOptions(true, false, "Chargeout Rate", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Quote", new[] { "Currency" })]
		[XPropertyDependency("this", new[] { "ChargeOutRate_Rate", "ItemType" })]
		public string ChargeOutRate_Rate_Formatted
		{
			get
			{
					if (this.ItemType != "TIME")
						return string.Empty;

					if (this.Quote != null && this.Quote.Currency != null)
						return this.ChargeOutRate_Rate.ToString(this.Quote.Currency.DisplayFormat);
					return this.ChargeOutRate_Rate.ToString();
			}
		}
		/// <summary>
		/// This and the later pass-through properties give an empty string (or null for nullable
		/// types) when Quote is null, so a report cell is blank rather than failing.
		/// </summary>
		[GarroraReportOptions(true, false, "Our Ref")]
		[XPropertyDependency("Quote", new[] { "OurRef" })]
		public string OurRef
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.OurRef;
				return string.Empty;
			}
		}
		[GarroraReportOptions(true, false, "Cust Ref")]
		[XPropertyDependency("Quote", new[] { "CustRef" })]
		public string CustRef
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CustRef;
				return string.Empty;
			}
		}
		[XPropertyDependency("Quote", new[] { "CategoryDescription" })]
		[GarroraReportOptions(true, false, "Quote Category")]
		[XGroupable]
		public string QuoteCategory
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CategoryDescription;
				return string.Empty;
			}
		}
		[XPropertyDependency("Quote", new[] { "StatusDescription" })]
		[GarroraReportOptions(true, false, "Quote Status")]
		[XGroupable]
		public string QuoteStatus
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.StatusDescription;
				return string.Empty;
			}
		}
		[XField("GroupID")]
		public int GroupID { get; private set; }
		/// <summary>
		/// Only MATERIAL items show a unit of sale; every other item type gives null, so the cell
		/// stays empty even though UnitOfSale is stored for all rows.
		/// </summary>
		[GarroraReportOptions(true, false, "Unit of Sale")]
		[XPropertyDependency("this", new[] { "ItemType", "UnitOfSale" })]
		public int? UnitOfSale_ForDisplay
		{
			get
			{
				if (this.ItemType == "MATERIAL")
					return this.UnitOfSale;
				return null;
			}
		}
		[XField("UnitOfSale")]
		public int UnitOfSale { get; private set; }
		/// <summary>
		/// Finds the quote's item group whose ID equals this item's GroupID and returns its Qty.
		/// For example, GroupID 3 with groups 1 and 3 returns the Qty of group 3. It is null when
		/// there is no quote, no group list or no match.
		/// </summary>
		[XPropertyDependency("this", new[] { "GroupID" })]
		[XPropertyDependency("Quote", new[] { "ItemGroups_Qty" })]
		public decimal? ItemGroupQty
		{
			get
			{
				if (!this.ItemGroupQty_CACHED)
				{
					this._ItemGroupQty = null;
					XItemGroup itemGroup = null;
					// Both the quote and its group list are checked, so a missing link leaves
					// itemGroup null instead of throwing.
					if (this.Quote != null && this.Quote.ItemGroups != null)
						itemGroup = this.Quote.ItemGroups.Find(o => o.ID == this.GroupID);
					// A null result is cached too, so a quote attached after the first read is not
					// picked up.
					this._ItemGroupQty = itemGroup == null ? (decimal?)null : itemGroup.Qty;
					this.ItemGroupQty_CACHED = true;
				}
				return this._ItemGroupQty;
			}
		}
		/// <summary>
		/// Uses the same lookup as ItemGroupQty, but a missing group gives an empty string rather
		/// than null.
		/// </summary>
		[XPropertyDependency("this", new[] { "GroupID" })]
		[XPropertyDependency("Quote", new[] { "ItemGroups_Desc" })]
		[GarroraReportOptions(true, false, "Group")]
		[XGroupable]
		public string ItemGroupDesc
		{
			get
			{
				if (!this.ItemGroupDesc_CACHED)
				{
					this._ItemGroupDesc = null;
					XItemGroup itemGroup = null;
					if (this.Quote != null && this.Quote.ItemGroups != null)
						itemGroup = this.Quote.ItemGroups.Find(o => o.ID == this.GroupID);
					this._ItemGroupDesc = itemGroup == null ? string.Empty : itemGroup.Description;
					this.ItemGroupDesc_CACHED = true;
				}
				return this._ItemGroupDesc;
			}
		}
		[XField("QuoteID")]
		public int QuoteID { get; private set; }
		/// <summary>
		/// Hours show only for TIME items; other types give null, so the hours summary skips them.
		/// </summary>
		[GarroraReportOptions(true, true, "Hours")]
		[XPropertyDependency("this", new[] { "HoursDurationDecimal", "ItemType" })]
		public decimal? HoursDurationDecimal_Display
		{
			get
			{
				if (this.ItemType == "TIME")
					return this.HoursDurationDecimal;
				return null;
			}
		}
		[XField("HoursDurationDecimal")]
		public decimal HoursDurationDecimal { get; private set; }
		/// <summary>
		/// The framework marks this for its precached default currency. The two native-currency
		/// totals treat a null value as "no conversion".
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
		public TCurrency DefaultCurrency { get; private set; }
		/// <summary>
		/// Converts Total from the quote's currency and exchange rate into the default currency and
		/// keeps the result after the first read.
		/// </summary>
		[GarroraReportOptions(true, false, "Total (native currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("this", new[] { "Total", "DefaultCurrency" })]
		[XPropertyDependency("Quote", new[] { "ExchangeRate", "Currency" })]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal Total_NativeCurrency
		{
			get
			{
				if (!this.Total_NativeCurrency_CACHED)
				{
						// All three of quote, quote currency and default currency must be present;
						// otherwise Total is used as it stands, in the quote's own currency.
						if (this.Quote != null && this.Quote.Currency != null && this.DefaultCurrency != null)
							this._Total_NativeCurrency = Utils.ConvertBetweenExchangeRates(this.Total, this.Quote.Currency.ID, this.Quote.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
						else
							this._Total_NativeCurrency = this.Total;
					this.Total_NativeCurrency_CACHED = true;
				}
				return this._Total_NativeCurrency;
			}
		}
		/// <summary>
		/// Formats the stored Total in the quote currency's display format when one is available,
		/// else with plain decimal ToString.
		/// </summary>
		[GarroraReportOptions(true, false, "Total", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Quote", new[] { "Currency" })]
		[XPropertyDependency("this", new[] { "Total", "ItemType" })]
		public string Total_Formatted
		{
			get
			{
					if (this.Quote != null && this.Quote.Currency != null)
						return this.Total.ToString(this.Quote.Currency.DisplayFormat);
				return this.Total.ToString();
			}
		}
		/// <summary>
		/// Works like Total_NativeCurrency but converts CostTotal, with the same fallback to the
		/// unconverted value when any currency link is missing.
		/// </summary>
		[GarroraReportOptions(true, false, "Cost Total (native currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("this", new[] { "CostTotal", "DefaultCurrency" })]
		[XPropertyDependency("Quote", new[] { "ExchangeRate", "Currency" })]
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		public decimal CostTotal_NativeCurrency
		{
			get
			{
				if (!this.CostTotal_NativeCurrency_CACHED)
				{
						if (this.Quote != null && this.Quote.Currency != null && this.DefaultCurrency != null)
							this._CostTotal_NativeCurrency = Utils.ConvertBetweenExchangeRates(this.CostTotal, this.Quote.Currency.ID, this.Quote.ExchangeRate, this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
						else
							this._CostTotal_NativeCurrency = this.CostTotal;
					this.CostTotal_NativeCurrency_CACHED = true;
				}
				return this._CostTotal_NativeCurrency;
			}
		}
		/// <summary>
		/// Formats CostTotal with the same currency-or-plain rule as Total_Formatted.
		/// </summary>
		[GarroraReportOptions(true, false, "Cost Total", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Quote", new[] { "Currency" })]
		[XPropertyDependency("this", new[] { "CostTotal", "ItemType" })]
		public string CostTotal_Formatted
		{
			get
			{
					if (this.Quote != null && this.Quote.Currency != null)
						return this.CostTotal.ToString(this.Quote.Currency.DisplayFormat);
				return this.CostTotal.ToString();
			}
		}
		[XField("Total")]
		public decimal Total { get; private set; }
		[XField("CostTotal")]
		public decimal CostTotal { get; private set; }
		[XField("ItemType")]
		public string ItemType { get; private set; }
		[XField("TaxAmount")]
		public decimal TaxAmount { get; private set; }
		[XField("TaxAmountNotRounded")]
		public decimal TaxAmountNotRounded { get; private set; }
		/// <summary>
		/// Profit is Total minus CostTotal. For example, Total 150 and CostTotal 100 give 50,
		/// formatted in the quote's currency when available.
		/// </summary>
		[GarroraReportOptions(true, false, "Profit")]
		[XPropertyDependency("this", new[] { "Total", "CostTotal" })]
		[XPropertyDependency("Quote", new[] { "Currency" })]
		public string ProfitFormatted
		{
			get
			{
				// The plain-format string is built first and replaced only when a currency format
				// exists, so a missing currency still yields a number.
				string s = ((this.Total - this.CostTotal)).ToString();
					if (this.Quote != null && this.Quote.Currency != null)
						s = ((this.Total - this.CostTotal)).ToString(this.Quote.Currency.DisplayFormat);
				return s;
			}
		}
		/// <summary>
		/// The margin is measured against the sell Total, not the cost. For example, Total 150 and
		/// CostTotal 100 give 50 / 150 * 100, which is 33.33 after rounding to two places, shown as
		/// "33.33%". A cost above Total gives a negative figure: Total 100 and cost 120 give
		/// "-20%".
		/// </summary>
		[GarroraReportOptions(true, false, "Profit Margin (%)")]
		[XPropertyDependency("this", new[] { "Total", "CostTotal" })]
		public string ProfitMarginPercent
		{
			get
			{
					// A zero Total returns an empty string before the division, because decimal
					// division by zero throws.
					if (this.Total == 0)
						return "";

					return (Rounding.Round((this.Total - this.CostTotal) / this.Total * 100, 2)).ToString() + "%";
			}
		}
		[XField("Description_PlainText")]
		[GarroraReportOptions(true, true, "Description")]
		public string Description_PlainText
		{ get; private set; }
		[GarroraReportOptions(true, true, "Part Ref")]
		[XField("PartRef")]
		[XGroupable]
		public string PartRef { get; private set; }
		/// <summary>
		/// Passes through the product's code, or an empty string when no product is linked.
		/// </summary>
		[GarroraReportOptions(true, false, "Product Code")]
		[XPropertyDependency("Product", new[] { "ProductCode" })]
		[XGroupable]
		public string ProductCode
		{
			get
			{
					if (this.Product != null)
						return this.Product.ProductCode;
				return string.Empty;
			}
		}
		/// <summary>
		/// Passes through the product's package description, with the same empty-string fallback.
		/// </summary>
		[XPropertyDependency("Product", new[] { "PackageDescription" })]
		[GarroraReportOptions(true, false, "Package Description")]
		public string PackageDescription
		{
			get
			{
					if (this.Product != null)
						return this.Product.PackageDescription;
				return string.Empty;
			}
		}
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, true, "Qty")]
		[XField("Quantity")]
		public decimal Quantity { get; private set; }
		/// <summary>
		/// Markup is stored as a whole percentage, as SellEachPrice's division by 100 shows.
		/// Dividing here gives a fraction for the Percent display format, so 25 becomes 0.25.
		/// </summary>
		[GarroraReportOptions(true, false, "Markup", GarroraReportOptions.eDisplayFormat.Percent)]
		[XPropertyDependency("this", new[] { "Markup" })]
		public decimal MarkupForDisplay { get { return (this.Markup / 100); } }
		[XField("Markup")]
		public decimal Markup { get; private set; }
		[XPropertyDependency("Quote", new[] { "QuoteDate" })]
		[GarroraReportOptions(true, true, "Quote Date")]
		[XGroupable]
		public DateTime? QuoteDate
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.QuoteDate;
				return null;
			}
		}
		[GarroraReportOptions(true, false, "Financial Year")]
		[XPropertyDependency("Quote", new[] { "FinancialYear" })]
		[XGroupable]
		public string FinancialYear
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.FinancialYear;
				return string.Empty;
			}
		}
		/// <summary>
		/// Nullable so that an item without a quote shows no number instead of zero.
		/// </summary>
		[XPropertyDependency("Quote", new[] { "QuoteNumber" })]
		[GarroraReportOptions(true, true, "Quote No")]
		[XGroupable]
		public int? QuoteNumber
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.QuoteNumber;
				return null;
			}
		}
		[XPropertyDependency("Quote", new[] { "FullQuoteNumber" })]
		[GarroraReportOptions(true, false, "Prefixed Quote No")]
		public string FullQuoteNumber
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.FullQuoteNumber;
				return string.Empty;
			}
		}
		/// <summary>
		/// Shows the unit Price before markup is applied, in the quote currency format when
		/// available.
		/// </summary>
		[GarroraReportOptions(true, false, "Price Each (before markup)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Quote", new[] { "Currency" })]
		[XPropertyDependency("this", new[] { "Price" })]
		public string PriceFormatted
		{
			get
			{
					if (this.Quote != null && this.Quote.Currency != null)
						return this.Price.ToString(this.Quote.Currency.DisplayFormat);
				return this.Price.ToString();
			}
		}
		[XField("Price")]
		public decimal Price { get; private set; }
		/// <summary>
		/// Formats the marked-up unit price from SellEachPrice with the same currency-or-plain
		/// rule.
		/// </summary>
		[GarroraReportOptions(true, false, "Price Each", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("Quote", new[] { "Currency" })]
		[XPropertyDependency("this", new[] { "SellEachPrice" })]
		public string SellEachPriceFormatted
		{
			get
			{
					if (this.Quote != null && this.Quote.Currency != null)
						return this.SellEachPrice.ToString(this.Quote.Currency.DisplayFormat);
				return this.SellEachPrice.ToString();
			}
		}
		/// <summary>
		/// Recomputed on every read, not cached. For example, Price 80 with Markup 25 gives 80 + 80
		/// * 25 / 100, which is 100.
		/// </summary>
		[XPropertyDependency("this", new[] { "Price", "Markup" })]
		public decimal SellEachPrice
		{
			get
			{
					return this.Price + (this.Price * this.Markup / 100);
			}
		}
		/// <summary>
		/// Left join on QuoteID. Every getter in this class that reads Quote checks it for null
		/// first.
		/// </summary>
		[XForeignKey("Quote", "ID", "QuoteID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public XQuote Quote { get; private set; }
		[XPropertyDependency("Quote", new[] { "CompanyName" })]
		[GarroraReportOptions(true, true, "Customer")]
		[XGroupable]
		public string CompanyName
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CompanyName;
				return string.Empty;
			}
		}
		[XPropertyDependency("Quote", new[] { "CompanyInvoiceContactName" })]
		[GarroraReportOptions(true, false, "Customer Invoice Contact")]
		[XGroupable]
		public string CompanyInvoiceContact
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CompanyInvoiceContactName;
				return string.Empty;
			}
		}
		[XPropertyDependency("Quote", new[] { "CompanyInvoiceContactTelephoneNumber" })]
		[GarroraReportOptions(true, false, "Customer Invoice Contact Tel No")]
		[XGroupable]
		public string CompanyInvoiceContactTelNo
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CompanyInvoiceContactTelephoneNumber;
				return string.Empty;
			}
		}
		[XPropertyDependency("Quote", new[] { "CompanyInvoiceContactEmail" })]
		[GarroraReportOptions(true, false, "Customer Invoice Contact Email")]
		[XGroupable]
		public string CompanyInvoiceContactEmail
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CompanyInvoiceContactEmail;
				return string.Empty;
			}
		}
		[XPropertyDependency("Quote", new[] { "CompanyMainContactName" })]
		[GarroraReportOptions(true, false, "Customer Main Contact")]
		[XGroupable]
		public string CompanyMainContact
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CompanyMainContactName;
				return string.Empty;
			}
		}
		[XPropertyDependency("Quote", new[] { "CompanyMainContactTelephoneNumber" })]
		[GarroraReportOptions(true, false, "Customer Main Contact Tel No")]
		[XGroupable]
		public string CompanyMainContactTelNo
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CompanyMainContactTelephoneNumber;
				return string.Empty;
			}
		}
		[XPropertyDependency("Quote", new[] { "CompanyMainContactEmail" })]
		[GarroraReportOptions(true, false, "Customer Main Contact Email")]
		[XGroupable]
		public string CompanyMainContactEmail
		{
			get
			{
					if (this.Quote != null)
						return this.Quote.CompanyMainContactEmail;
				return string.Empty;
			}
		}
		/// <summary>
		/// Uses the engineer contact's FullName, or an empty string when no contact is linked.
		/// </summary>
		[GarroraReportOptions(true, false, "Engineer")]
		[XPropertyDependency("Engineer", new[] { "FullName" })]
		public string EngineerName
		{
			get
			{
				if (this.Engineer != null)
					return this.Engineer.FullName;
				return string.Empty;
			}
		}
		/// <summary>
		/// The engineer is a Contact row reached through ContactID, using a left join like the
		/// other links.
		/// </summary>
		[XForeignKey("Contact", "ID", "ContactID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public XContact Engineer { get; private set; }
		[XForeignKey("Product", "ID", "ProductID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public XProduct Product { get; private set; }
		/// <summary>
		/// The dependency attributes name one linker list for SQL Server and two for Access; the
		/// getter reads the merged EffectiveInvoiceItemLinkers in every case.
		/// </summary>
		[GarroraReportOptions(true, false, "Invoiced")]
		[XPropertyDependency(eDatabaseType.SQLServer, "InvoiceItemLinkers", new[] { "InvoiceNumber", "InvoiceID" })]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceItemLinkers1", new[] { "InvoiceNumber", "InvoiceID" })]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceItemLinkers2", new[] { "InvoiceNumber", "InvoiceID" })]
		[XPropertyDependency("Quote", new[] { "InvoiceIDs", "InvoiceNumbers" })]
		public bool Invoiced
		{
			get
			{
				// True as soon as any linker of this item refers to an invoice that also appears
				// in the quote's EffectiveInvoiceLinkers with an InvoiceNumber above zero. The
				// number checked is the quote linker's, not the item linker's. For example,
				// linkers for invoices 7 and 9, where the quote lists invoice 9 with a positive
				// number, give true at 9. With no quote or no linkers the result stays false.
				if (!this.Invoiced_CACHED)
				{
					this._Invoiced = false;
					// A null merged list means none of the three linker lists was loaded, so the
					// loop is skipped.
					if (this.EffectiveInvoiceItemLinkers != null)
						foreach (var itemlinker in this.EffectiveInvoiceItemLinkers)
							if (this.Quote != null && this.Quote.EffectiveInvoiceLinkers != null
								&& this.Quote.EffectiveInvoiceLinkers.Exists(o => o.InvoiceID == itemlinker.InvoiceID)
								&& this.Quote.EffectiveInvoiceLinkers.Find(o => o.InvoiceID == itemlinker.InvoiceID).InvoiceNumber > 0)
							{
								// The first qualifying linker decides the answer, so the loop
								// stops there.
								this._Invoiced = true;
								break;
							}
					this.Invoiced_CACHED = true;
				}
				return this._Invoiced;
			}
		}
		/// <summary>
		/// Builds the item's invoice numbers as one string, using the same quote-side filter as
		/// Invoiced.
		/// </summary>
		[GarroraReportOptions(true, false, "Invoice Number/s")]
		[XPropertyDependency(eDatabaseType.SQLServer, "InvoiceItemLinkers", new[] { "InvoiceNumber", "InvoiceID" })]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceItemLinkers1", new[] { "InvoiceNumber", "InvoiceID" })]
		[XPropertyDependency(eDatabaseType.Access, "InvoiceItemLinkers2", new[] { "InvoiceNumber", "InvoiceID" })]
		[XPropertyDependency("Quote", new[] { "InvoiceIDs", "InvoiceNumbers" })]
		public string InvoiceNumbers
		{
			get
			{
				// Each qualifying linker must also have a non-null InvoiceNumber of its own, and
				// that item-side number is what gets written. Repeats are not removed, so two
				// linkers on one invoice list its number twice.
				if (!this.InvoiceNumbers_CACHED)
				{
					StringBuilder result = new StringBuilder();
					if (this.EffectiveInvoiceItemLinkers != null)
						foreach (var itemlinker in this.EffectiveInvoiceItemLinkers)
							if (itemlinker.InvoiceNumber != null && this.Quote != null && this.Quote.EffectiveInvoiceLinkers != null
								&& this.Quote.EffectiveInvoiceLinkers.Exists(o => o.InvoiceID == itemlinker.InvoiceID)
								&& this.Quote.EffectiveInvoiceLinkers.Find(o => o.InvoiceID == itemlinker.InvoiceID).InvoiceNumber > 0)
							{
								// The first number goes in bare and each later one is prefixed
								// with MULTIPLE_SEPARATOR. For example, 1001 then 1002 give
								// "1001", the separator, then "1002". No match leaves an empty
								// string.
								if (result.Length == 0)
									result.Append(itemlinker.InvoiceNumber.ToString());
								else
									result.Append(MULTIPLE_SEPARATOR + itemlinker.InvoiceNumber.ToString());
							}
					this._InvoiceNumbers = result.ToString();
					this.InvoiceNumbers_CACHED = true;
				}
				return this._InvoiceNumbers;
			}
		}
		/// <summary>
		/// Each list matches linker rows whose ForeignTable holds the literal QuoteItem tag and
		/// whose ForeignID equals this item's ID.
		/// </summary>
		[XForeignKey("VInvoiceItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[QuoteItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVInvoiceItemLinker> InvoiceItemLinkers { get; private set; }
		[XForeignKey("VInvoiceItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[QuoteItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVInvoiceItemLinker> InvoiceItemLinkers1 { get; private set; }
		[XForeignKey("VInvoiceItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[QuoteItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVInvoiceItemLinker> InvoiceItemLinkers2 { get; private set; }
		/// <summary>
		/// Merges the three linker lists into one so that Invoiced and InvoiceNumbers need not know
		/// which lists the database type fills.
		/// </summary>
		public List<XVInvoiceItemLinker> EffectiveInvoiceItemLinkers
		{
			get
			{
				// The merged list is cached on first read, and both invoice getters read it.
				// Whichever of them runs first fixes the linker set for both.
				if (!this.EffectiveInvoiceItemLinkers_CACHED)
				{
					this._EffectiveInvoiceItemLinkers = null;
					// The result is null only when all three lists are null. It is an empty list
					// when at least one list exists but has no rows, which keeps the two cases
					// apart for callers.
					if (this.InvoiceItemLinkers != null
						|| this.InvoiceItemLinkers1 != null
						|| this.InvoiceItemLinkers2 != null)
					{
						// Rows keep the order InvoiceItemLinkers, then InvoiceItemLinkers1, then
						// InvoiceItemLinkers2. InvoiceNumbers writes its numbers in this order.
						this._EffectiveInvoiceItemLinkers = new List<XVInvoiceItemLinker>();
						if (this.InvoiceItemLinkers != null)
							this._EffectiveInvoiceItemLinkers.AddRange(this.InvoiceItemLinkers);
						if (this.InvoiceItemLinkers1 != null)
							this._EffectiveInvoiceItemLinkers.AddRange(this.InvoiceItemLinkers1);
						if (this.InvoiceItemLinkers2 != null)
							this._EffectiveInvoiceItemLinkers.AddRange(this.InvoiceItemLinkers2);
					}
					this.EffectiveInvoiceItemLinkers_CACHED = true;
				}
				return this._EffectiveInvoiceItemLinkers;
			}
		}
		/// <summary>
		/// Attaches each linked object by a name that matches its property and foreign-key
		/// attribute. This must happen before any cached getter is read, or those getters keep
		/// results computed with null links.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			this.ReadSingleton<XQuoteItem, XQuote>(path, stuff, "Quote", true);
			this.ReadSingleton<XQuoteItem, XContact>(path, stuff, "Engineer", true);
			this.ReadSingleton<XQuoteItem, XProduct>(path, stuff, "Product", true);
			this.ReadList<XQuoteItem, XVInvoiceItemLinker>(path, stuff, "InvoiceItemLinkers", true);
			this.ReadList<XQuoteItem, XVInvoiceItemLinker>(path, stuff, "InvoiceItemLinkers1", true);
			this.ReadList<XQuoteItem, XVInvoiceItemLinker>(path, stuff, "InvoiceItemLinkers2", true);
		}
		/// <summary>
		/// Copies only the columns listed in nonXBaseFieldItems, reading each by its ordinal, and
		/// ignores names not handled in the switch. A column that is not listed leaves its property
		/// at its prior value. The setters are private, so a new stored column needs a case here to
		/// be filled.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (var nonXBaseFieldItem in nonXBaseFieldItems)
			{
				switch (nonXBaseFieldItem.FieldName)
				{
					case "QuoteID":
						// Each case passes the property's current value together with the raw
						// reader value to XAssignValue and stores what it returns.
						this.QuoteID = XAssignValue(this.QuoteID, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "HoursDurationDecimal":
						this.HoursDurationDecimal = XAssignValue(this.HoursDurationDecimal, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "Total":
						this.Total = XAssignValue(this.Total, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "CostTotal":
						this.CostTotal = XAssignValue(this.CostTotal, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "ItemType":
						this.ItemType = XAssignValue(this.ItemType, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "TaxAmount":
						this.TaxAmount = XAssignValue(this.TaxAmount, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "TaxAmountNotRounded":
						this.TaxAmountNotRounded = XAssignValue(this.TaxAmountNotRounded, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "Description_PlainText":
						this.Description_PlainText = XAssignValue(this.Description_PlainText, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "PartRef":
						this.PartRef = XAssignValue(this.PartRef, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "Markup":
						this.Markup = XAssignValue(this.Markup, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "Price":
						this.Price = XAssignValue(this.Price, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "Quantity":
						this.Quantity = XAssignValue(this.Quantity, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "GroupID":
						this.GroupID = XAssignValue(this.GroupID, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "UnitOfSale":
						this.UnitOfSale = XAssignValue(this.UnitOfSale, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "ChargeOutRate_Description":
						this.ChargeOutRate_Description = XAssignValue(this.ChargeOutRate_Description, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "CostRate_Description":
						this.CostRate_Description = XAssignValue(this.CostRate_Description, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "CostRate_Rate":
						this.CostRate_Rate = XAssignValue(this.CostRate_Rate, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "CostEach":
						this.CostEach = XAssignValue(this.CostEach, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "ChargeOutRate_Rate":
						this.ChargeOutRate_Rate = XAssignValue(this.ChargeOutRate_Rate, dr[nonXBaseFieldItem.Ordinal]);
						break;
					case "ItemDate":
						// ItemDate is the only nullable stored column in this switch; the rest are
						// strings or non-nullable numbers.
						this.ItemDate = XAssignValue(this.ItemDate, dr[nonXBaseFieldItem.Ordinal]);
						break;
				}
			}
		}
	}
}
