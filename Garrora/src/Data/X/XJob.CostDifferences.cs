/*
 * Computes cached report figures for a job by setting its linked quotes, purchase orders, purchase
 * invoices and invoices against the job's own material and total values, all in the job's default
 * currency. Each getter works the same way. While its _CACHED flag is false, it walks the relevant
 * Effective...Linkers collection and converts each linked document's total through
 * Utils.ConvertBetweenExchangeRates when both currencies are known. It adds each contribution to a
 * running sum, records it with RegisterCustomTotalValue, then stores the result in its backing
 * field and sets the flag. Later reads return the stored field for as long as the flag stays true.
 */
using Garrora.ReportClasses;
using Garrora.Interfaces;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{	
	public partial class XJob : XBase, IXClassifications, IHasCloudStatus, IXPreloadNotes, IPrintable, INumberedDocument
	{
		#region Extra Aggregate Methods
		/// <summary>
		/// Sums the materials cost of every linked quote, converted to the default currency. Unlike
		/// the other figures here it is nullable: it stays null when there are no quote linkers,
		/// when no linker has a QuoteTotalMaterialsCost, or when every such quote is already
		/// registered. Example: two quotes with material costs 100 and 250 and no currency on
		/// either give 100 + 250 = 350.
		/// </summary>
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Quote Total Materials Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
		[XPropertyDependency("this", "DefaultCurrency")]
		public decimal? QuoteTotalMaterialsCostNativeCurrency
		{
			get
			{
				// The sum is built only on the first read after the flag is cleared; otherwise the
				// stored backing field is returned directly.
				if (!this.QuoteTotalMaterialsCostNativeCurrency_CACHED)
				{
					// Val starts as null rather than zero, so a job with nothing to sum reports no
					// value instead of 0.
					decimal? Val = null;
					// With no quote linker collection the loop is skipped and the cached result is
					// null.
					if (this.EffectiveQuoteLinkers != null)
					{
						foreach (XVQuoteLinker XLink in this.EffectiveQuoteLinkers)
						{

							// A quote with no materials cost is skipped entirely: it is neither
							// counted as zero nor registered.
							if (XLink.QuoteTotalMaterialsCost != null)
							{
								int ID = XLink.QuoteID;
								// This name is the key for both the registered check and the
								// registration below, so it must match across the two calls.
								string PropName = "QuoteTotalMaterialsCostNativeCurrency";

								// A quote ID that CustomValueRegistered already reports for this
								// property name is skipped, so its cost is neither added nor
								// registered again in this pass.
								if (!this.CustomValueRegistered(PropName, typeof(XQuote), ID))
								{
									decimal TotVal;

									// A quote with no stored exchange rate is converted as if its
									// rate were 1.
									decimal QuoteExchangeRate = 1;
									if (XLink.QuoteExchangeRate != null)
									{
										QuoteExchangeRate = (decimal)XLink.QuoteExchangeRate;
									}

									// Conversion needs both the quote's currency and the job's
									// default currency. If either is missing, the raw quote amount
									// is used unconverted.
									if (XLink.QuoteCurrency != null && this.DefaultCurrency != null)
									{
										TotVal = Utils.ConvertBetweenExchangeRates((decimal)XLink.QuoteTotalMaterialsCost,XLink.QuoteCurrency.ID,QuoteExchangeRate,DefaultCurrency.ID,DefaultCurrency.ExchangeRate);
									}
									else
									{
										TotVal = (decimal)XLink.QuoteTotalMaterialsCost;
									}

									// Lifted arithmetic on a null decimal? gives null, so the
									// first contributing quote must assign rather than add; only
									// later quotes use +=.
									if (Val == null)
									{
										Val = TotVal;
									}
									else
									{
										Val += TotVal;
									}
									// Records this quote's converted amount under its quote ID,
									// with XJob as owner type and XQuote as source type. Unlike
									// the other getters in this file, it passes no label.
									this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XQuote));
								}
							}
						}
					}

					// A null result is cached as well, because the flag is set whether or not any
					// quote contributed.
					this._QuoteTotalMaterialsCostNativeCurrency = Val;
					this.QuoteTotalMaterialsCostNativeCurrency_CACHED = true;
				}
				return this._QuoteTotalMaterialsCostNativeCurrency;
			}
		}

		/// <summary>
		/// Job material cost minus the converted totals of the linked purchase orders. Example:
		/// TotalMaterialCostNativeCurrency 1000 with purchase orders of 300 and 200 gives Val =
		/// -300 - 200 = -500, and a result of 1000 - 500 = 500. The result goes negative when the
		/// orders exceed the material cost.
		/// </summary>
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Job Material Cost - PO Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
		[XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency("this", "TotalMaterialCostNativeCurrency")]
        public decimal Diff_JobMaterialCost_POCost_NativeCurrency
		{
			get
			{
				if (!this.Diff_JobMaterialCost_POCost_NativeCurrency_CACHED)
				{
					// Val is a plain decimal starting at zero, so a job with no usable purchase
					// orders returns exactly its material cost.
					decimal Val = 0m;

                    string PropName = "Diff_JobMaterialCost_POCost_NativeCurrency";

                    if (this.EffectivePOLinkers != null)
                    {
                        foreach (XVPOLinker XLink in this.EffectivePOLinkers)
                        {
                            // Linkers whose PurchaseOrder is null are ignored; the ID used for
                            // registration comes from the order itself, not from the linker.
                            if (XLink.PurchaseOrder != null)
                            {
                                int ID = XLink.PurchaseOrder.ID;

                                // An order already registered under this property name is skipped,
                                // so its total is neither subtracted nor registered again.
                                if (!this.CustomValueRegistered(PropName, typeof(XPurchaseOrder), ID))
                                {
                                    decimal TotVal;

                                    // Converts from the order's own currency and stored exchange
                                    // rate to the job's default currency. Without both currencies,
                                    // the order total is taken as it stands.
                                    if (XLink.PurchaseOrder.Currency != null && this.DefaultCurrency != null)
                                    {
                                        TotVal = Utils.ConvertBetweenExchangeRates(XLink.PurchaseOrder.Total, XLink.PurchaseOrder.Currency.ID, XLink.PurchaseOrder.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        TotVal = XLink.PurchaseOrder.Total;
                                    }

                                    // The total is negated so that Val accumulates a subtraction,
                                    // and the registered entry carries the sign with which it
                                    // enters the difference.
                                    TotVal = -TotVal;

                                    Val += TotVal;

                                    // Registers the negative contribution, then passes -TotVal,
                                    // which is the positive order total, as the labelled "PO
                                    // Total" amount.
                                    this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XPurchaseOrder), "PO Total", -TotVal);
                                }
                            }
                        }
                    }

                    // The job-level term is registered only when non-zero, with a null ID and null
                    // source type. It is still added on the final line, where a zero changes
                    // nothing.
                    if (this.TotalMaterialCostNativeCurrency != 0)
                    {
                        this.RegisterCustomTotalValue(PropName, null, this.TotalMaterialCostNativeCurrency, typeof(XJob), null, "Job Materials Cost");
                    }
                    

					// The final figure combines the negated order totals with the job material
					// cost. Example: -500 + 1000 = 500.
					this._Diff_JobMaterialCost_POCost_NativeCurrency = Val + this.TotalMaterialCostNativeCurrency;
					this.Diff_JobMaterialCost_POCost_NativeCurrency_CACHED = true;
				}
				return this._Diff_JobMaterialCost_POCost_NativeCurrency;
			}
		}

		/// <summary>
		/// Job material cost minus the converted totals of the linked purchase invoices, plus the
		/// stored nett of each purchase credit linked to those invoices. Example: material cost
		/// 1000 and one invoice of 600 carrying a credit of 50 give Val = -600 + 50 = -550, and a
		/// result of 1000 - 550 = 450.
		/// </summary>
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Job Material Cost - PI Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
		[XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency("this", "TotalMaterialCostNativeCurrency")]
        public decimal Diff_JobMaterialCost_PICost_NativeCurrency
		{
			get
			{
				if (!this.Diff_JobMaterialCost_PICost_NativeCurrency_CACHED)
				{
					decimal Val = 0m;

                    string PropName = "Diff_JobMaterialCost_PICost_NativeCurrency";

                    // With no invoice linkers, only the job material cost remains in the result.
                    if (this.EffectivePILinkers != null)
                    {
                        foreach (XVPILinker XLink in this.EffectivePILinkers)
                        {
                            if (XLink.PurchaseInvoice != null)
                            {
                                int ID = XLink.PurchaseInvoice.ID;

                                // An invoice already registered under this property name is
                                // skipped together with all of its credits, because the credit
                                // loop sits inside this check.
                                if (!this.CustomValueRegistered(PropName, typeof(XPurchaseInvoice), ID))
                                {
                                    decimal TotVal;

                                    if (XLink.PurchaseInvoice.Currency != null && this.DefaultCurrency != null)
                                    {
                                        TotVal = Utils.ConvertBetweenExchangeRates(XLink.PurchaseInvoice.Total, XLink.PurchaseInvoice.Currency.ID, XLink.PurchaseInvoice.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        TotVal = XLink.PurchaseInvoice.Total;
                                    }

                                    // Negating first means the invoice total is subtracted while
                                    // credits below are added, so a credit reduces the net
                                    // purchase cost.
                                    TotVal = -TotVal;
                                    Val += TotVal;

                                    // Registers the negative contribution, then the positive
                                    // invoice total as the "PI Total" amount.
                                    this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XPurchaseInvoice), "PI Total", -TotVal);

                                    // Credits are reached only through each invoice's
                                    // EffectivePurchaseCreditLinkers; an invoice without that
                                    // collection contributes its total alone.
                                    if (XLink.PurchaseInvoice.EffectivePurchaseCreditLinkers != null)
                                    {
                                        foreach (XVPurchaseCreditLinker XLink2 in XLink.PurchaseInvoice.EffectivePurchaseCreditLinkers)
                                        {
                                            // A credit with a null stored nett is skipped. Other
                                            // credits are added as stored, with no currency
                                            // conversion.
                                            if (XLink2.TotalNettStoredNativeCurrency != null)
                                            {
                                                Val = Val + (decimal)XLink2.TotalNettStoredNativeCurrency;
                                                // Each credit is registered under its invoice's ID,
                                                // with XPurchaseCredit as source type, the label "PC
                                                // Total" and the credit amount as the final
                                                // argument.
                                                this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XPurchaseCredit), "PC Total", (decimal)XLink2.TotalNettStoredNativeCurrency);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Registered only when non-zero, with a null ID and null source type, labelled
                    // "Job Materials Cost".
                    if (this.TotalMaterialCostNativeCurrency != 0)
                    {
                        this.RegisterCustomTotalValue(PropName, null, this.TotalMaterialCostNativeCurrency, typeof(XJob), null, "Job Materials Cost");
                    }

					// Example: Val of -550 plus material cost 1000 gives 450.
					this._Diff_JobMaterialCost_PICost_NativeCurrency = Val + this.TotalMaterialCostNativeCurrency;
					this.Diff_JobMaterialCost_PICost_NativeCurrency_CACHED = true;
				}
				return this._Diff_JobMaterialCost_PICost_NativeCurrency;
			}
		}


		/// <summary>
		/// Has the same invoice and credit logic as the previous property, but the job term is
		/// TotalMaterialNativeCurrency, labelled "Job Materials Charge". Example: a material charge
		/// of 1500 with one invoice of 600 and a credit of 50 gives 1500 - 600 + 50 = 950.
		/// </summary>
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Job Material Charge - PI Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
		[XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency("this", "TotalMaterialNativeCurrency")]
        public decimal Diff_JobMaterialCharge_PICost_NativeCurrency
		{
			get
			{
				if (!this.Diff_JobMaterialCharge_PICost_NativeCurrency_CACHED)
				{
					decimal Val = 0m;

                    string PropName = "Diff_JobMaterialCharge_PICost_NativeCurrency";

                    if (this.EffectivePILinkers != null)
                    {
                        foreach (XVPILinker XLink in this.EffectivePILinkers)
                        {
                            if (XLink.PurchaseInvoice != null)
                            {
                                int ID = XLink.PurchaseInvoice.ID;

                                // Skipping a registered invoice also skips its credits, as in the
                                // cost version.
                                if (!this.CustomValueRegistered(PropName, typeof(XPurchaseInvoice), ID))
                                {
                                    decimal TotVal;

                                    if (XLink.PurchaseInvoice.Currency != null && this.DefaultCurrency != null)
                                    {
                                        TotVal = Utils.ConvertBetweenExchangeRates(XLink.PurchaseInvoice.Total, XLink.PurchaseInvoice.Currency.ID, XLink.PurchaseInvoice.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        TotVal = XLink.PurchaseInvoice.Total;
                                    }

                                    // Invoice totals are negated and subtracted; credits below are
                                    // added back.
                                    TotVal = -TotVal;
                                    Val += TotVal;

                                    this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XPurchaseInvoice), "PI Total", -TotVal);

                                    // Only credits with a stored nett value take part; they are
                                    // added without conversion.
                                    if (XLink.PurchaseInvoice.EffectivePurchaseCreditLinkers != null)
                                    {
                                        foreach (XVPurchaseCreditLinker XLink2 in XLink.PurchaseInvoice.EffectivePurchaseCreditLinkers)
                                        {
                                            if (XLink2.TotalNettStoredNativeCurrency != null)
                                            {
                                                Val = Val + (decimal)XLink2.TotalNettStoredNativeCurrency;
                                                // Registered under the invoice's ID with
                                                // XPurchaseCredit as source type and the credit
                                                // amount as the final argument.
                                                this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XPurchaseCredit), "PC Total", (decimal)XLink2.TotalNettStoredNativeCurrency);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Registered only when non-zero; the final line still adds the charge even
                    // when it is zero.
                    if (this.TotalMaterialNativeCurrency != 0)
                    {
                        this.RegisterCustomTotalValue(PropName, null, this.TotalMaterialNativeCurrency, typeof(XJob), null, "Job Materials Charge");
                    }

					// Example: Val of -550 plus material charge 1500 gives 950.
					this._Diff_JobMaterialCharge_PICost_NativeCurrency = Val + this.TotalMaterialNativeCurrency;
					this.Diff_JobMaterialCharge_PICost_NativeCurrency_CACHED = true;
				}
				return this._Diff_JobMaterialCharge_PICost_NativeCurrency;
			}
		}

		/// <summary>
		/// Job material charge minus the converted totals of the linked purchase orders. Example:
		/// TotalMaterialNativeCurrency 1500 with orders of 300 and 200 gives 1500 - 500 = 1000.
		/// </summary>
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Job Material Charge - PO Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
		[XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency("this", "TotalMaterialNativeCurrency")]
        public decimal Diff_JobMaterialCharge_POCost_NativeCurrency
		{
			get
			{
				if (!this.Diff_JobMaterialCharge_POCost_NativeCurrency_CACHED)
				{
					decimal Val = 0m;

                    string PropName = "Diff_JobMaterialCharge_POCost_NativeCurrency";

                    if (this.EffectivePOLinkers != null)
                    {
                        foreach (XVPOLinker XLink in this.EffectivePOLinkers)
                        {
                            if (XLink.PurchaseOrder != null)
                            {
                                int ID = XLink.PurchaseOrder.ID;

                                // Orders already registered under this property name are skipped,
                                // so each order ID contributes at most once per pass.
                                if (!this.CustomValueRegistered(PropName, typeof(XPurchaseOrder), ID))
                                {
                                    decimal TotVal;

                                    if (XLink.PurchaseOrder.Currency != null && this.DefaultCurrency != null)
                                    {
                                        TotVal = Utils.ConvertBetweenExchangeRates(XLink.PurchaseOrder.Total, XLink.PurchaseOrder.Currency.ID, XLink.PurchaseOrder.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        TotVal = XLink.PurchaseOrder.Total;
                                    }

                                    // Negated so the order total is subtracted from the charge and
                                    // registered with that sign.
                                    TotVal = -TotVal;

                                    Val += TotVal;

                                    // Registers the negative contribution, then the positive order
                                    // total as the "PO Total" amount.
                                    this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XPurchaseOrder), "PO Total", -TotVal);
                                }
                            }
                        }
                    }

                    // The job-level term is registered only when non-zero, with a null ID and null
                    // source type.
                    if (this.TotalMaterialNativeCurrency != 0)
                    {
                        this.RegisterCustomTotalValue(PropName, null, this.TotalMaterialNativeCurrency, typeof(XJob), null, "Job Materials Charge");
                    }


					// Example: Val of -500 plus charge 1500 gives 1000.
					this._Diff_JobMaterialCharge_POCost_NativeCurrency = Val + this.TotalMaterialNativeCurrency;
					this.Diff_JobMaterialCharge_POCost_NativeCurrency_CACHED = true;
				}
				return this._Diff_JobMaterialCharge_POCost_NativeCurrency;
			}
		}

		/// <summary>
		/// Converted quote totals minus the stored nett of each linked invoice, with no job-level
		/// term. Example: quotes of 1000 and 500 in the default currency and invoices of 900 and
		/// 400 give 1500 - 1300 = 200. A negative result means more was invoiced than quoted.
		/// </summary>
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Quoted Total - Invoice Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "QuoteLinkers", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "QuoteLinkers1", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "QuoteLinkers2", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", "TotalNettStoredNativeCurrency", "InvoiceID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", "TotalNettStoredNativeCurrency", "InvoiceID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", "TotalNettStoredNativeCurrency", "InvoiceID")]
        public decimal Diff_QuoteCharge_InvoiceCharge_NativeCurrency
		{
			get
			{
				if (!this.Diff_QuoteCharge_InvoiceCharge_NativeCurrency_CACHED)
				{
					decimal Val = 0m;
                    string PropName = "Diff_QuoteCharge_InvoiceCharge_NativeCurrency";

                    if (this.EffectiveQuoteLinkers != null)
					{
						foreach (XVQuoteLinker XLink in EffectiveQuoteLinkers)
						{

							// A quote with no total is skipped and not registered.
							if (XLink.QuoteTotal != null)
							{
                                int ID = XLink.QuoteID;

                                if (!this.CustomValueRegistered(PropName, typeof(XQuote), ID))
                                {
                                    decimal TotVal;

                                    // A quote with no stored exchange rate is converted at a rate
                                    // of 1.
                                    decimal QuoteExchangeRate = 1;
                                    if (XLink.QuoteExchangeRate != null)
                                    {
                                        QuoteExchangeRate = (decimal)XLink.QuoteExchangeRate;
                                    }

                                    // Without both currencies, the quote total is used
                                    // unconverted.
                                    if (XLink.QuoteCurrency != null && this.DefaultCurrency != null)
                                    {
                                        TotVal = Utils.ConvertBetweenExchangeRates((decimal)XLink.QuoteTotal, XLink.QuoteCurrency.ID, QuoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        TotVal = (decimal)XLink.QuoteTotal;
                                    }

                                    Val += TotVal;
                                    // Quote contributions are registered as positive amounts,
                                    // labelled "Quote Total".
                                    this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XQuote), "Quote Total");
                                }
                            }
						}
					}

                    // Invoices are processed after all quotes; both loops add to the same Val.
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker XLink in EffectiveInvoiceLinkers)
                        {

                            // Invoice nett values are used as stored, with no currency conversion,
                            // and invoices with a null value are skipped.
                            if (XLink.TotalNettStoredNativeCurrency != null)
                            {
                                int ID = XLink.InvoiceID;

                                // Invoice IDs are checked against registrations of type XInvoice,
                                // so a quote and an invoice sharing a numeric ID do not block each
                                // other.
                                if (!this.CustomValueRegistered(PropName, typeof(XInvoice), ID))
                                {
                                    if (XLink.TotalNettStoredNativeCurrency != null)
                                    {
                                        // Each invoice's nett is subtracted from the quoted sum.
                                        Val -= (decimal)XLink.TotalNettStoredNativeCurrency;

                                        // Registered with a negative sign, matching how the amount
                                        // enters the difference.
                                        this.RegisterCustomTotalValue(PropName, ID, -(decimal)XLink.TotalNettStoredNativeCurrency, typeof(XJob), typeof(XInvoice), "Invoice Total");
                                    }
                                }
                            }
                        }
                    }

                    // Unlike the material figures, nothing job-level is added here; the result is
                    // quotes minus invoices only.
                    this._Diff_QuoteCharge_InvoiceCharge_NativeCurrency = Val;
					this.Diff_QuoteCharge_InvoiceCharge_NativeCurrency_CACHED = true;
				}
				return this._Diff_QuoteCharge_InvoiceCharge_NativeCurrency;
			}
		}


		/// <summary>
		/// Converted quote totals minus the job's TotalStoredNativeCurrency. Example: quotes of
		/// 1200 and 800 in the default currency and a job total of 1750 give 2000 - 1750 = 250.
		/// </summary>
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Quoted Total - Job Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
        [XPropertyDependency("this", "TotalStoredNativeCurrency")]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "QuoteLinkers", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "QuoteLinkers1", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "QuoteLinkers2", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        public decimal Diff_QuoteCharge_JobCharge_NativeCurrency
		{
			get
			{
				if (!this.Diff_QuoteCharge_JobCharge_NativeCurrency_CACHED)
				{
					decimal Val = 0m;
                    string PropName = "Diff_QuoteCharge_JobCharge_NativeCurrency";

                    if (this.EffectiveQuoteLinkers != null)
					{
						foreach (XVQuoteLinker XLink in EffectiveQuoteLinkers)
						{

							// Quotes with a null total are skipped and not registered.
							if (XLink.QuoteTotal != null)
							{
								int ID = XLink.QuoteID;

                                // A quote ID already registered under this property name is
                                // skipped.
                                if (!this.CustomValueRegistered(PropName, typeof(XQuote), ID))
                                {
                                    decimal TotVal;

                                    // A quote with no stored exchange rate is converted at a rate
                                    // of 1.
                                    decimal QuoteExchangeRate = 1;
                                    if (XLink.QuoteExchangeRate != null)
                                    {
                                        QuoteExchangeRate = (decimal)XLink.QuoteExchangeRate;
                                    }

                                    // Without both currencies, the quote total is used
                                    // unconverted.
                                    if (XLink.QuoteCurrency != null && this.DefaultCurrency != null)
                                    {
                                        TotVal = Utils.ConvertBetweenExchangeRates((decimal)XLink.QuoteTotal, XLink.QuoteCurrency.ID, QuoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        TotVal = (decimal)XLink.QuoteTotal;
                                    }

                                    Val += TotVal;
                                    // Each quote is registered as a positive amount, labelled
                                    // "Quote Total".
                                    this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XQuote), "Quote Total");
                                }
                            }
						}
					}

                    // The job total is registered negated, with a null ID and null source type,
                    // and only when non-zero.
                    if (this.TotalStoredNativeCurrency != 0)
                    {
                        this.RegisterCustomTotalValue(PropName, null, -this.TotalStoredNativeCurrency, typeof(XJob), null, "Job Total");
                    }

					// Here the job total is subtracted, whereas the material figures add the job
					// term. Example: 2000 - 1750 = 250.
					this._Diff_QuoteCharge_JobCharge_NativeCurrency = Val-this.TotalStoredNativeCurrency;
					this.Diff_QuoteCharge_JobCharge_NativeCurrency_CACHED = true;
				}
				return this._Diff_QuoteCharge_JobCharge_NativeCurrency;
			}
		}


		/// <summary>
		/// Converted quote totals minus the job's TotalStoredCostNativeCurrency. Example: a single
		/// quote of 2000 in the default currency and a job cost of 1400 give 600.
		/// </summary>
		[XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, false, "Quoted Total - Job Total Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
        [XPropertyDependency("this", "TotalStoredCostNativeCurrency")]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "QuoteLinkers", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "QuoteLinkers1", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "QuoteLinkers2", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        public decimal Diff_QuoteCharge_JobCost_NativeCurrency
		{
			get
			{
				if (!this.Diff_QuoteCharge_JobCost_NativeCurrency_CACHED)
				{
					decimal Val = 0m;
                    string PropName = "Diff_QuoteCharge_JobCost_NativeCurrency";

                    if (this.EffectiveQuoteLinkers != null)
					{
						foreach (XVQuoteLinker XLink in EffectiveQuoteLinkers)
						{

							// Quotes with a null total are skipped and not registered.
							if (XLink.QuoteTotal != null)
							{
                                int ID = XLink.QuoteID;

                                // A quote ID already registered under this property name is
                                // skipped.
                                if (!this.CustomValueRegistered(PropName, typeof(XQuote), ID))
                                {
                                    decimal TotVal;

                                    // A quote with no stored exchange rate is converted at a rate
                                    // of 1.
                                    decimal QuoteExchangeRate = 1;
                                    if (XLink.QuoteExchangeRate != null)
                                    {
                                        QuoteExchangeRate = (decimal)XLink.QuoteExchangeRate;
                                    }

                                    // Without both currencies, the quote total is used
                                    // unconverted.
                                    if (XLink.QuoteCurrency != null && this.DefaultCurrency != null)
                                    {
                                        TotVal = Utils.ConvertBetweenExchangeRates((decimal)XLink.QuoteTotal, XLink.QuoteCurrency.ID, QuoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        TotVal = (decimal)XLink.QuoteTotal;
                                    }

                                    Val += TotVal;
                                    // Each quote is registered as a positive amount, labelled
                                    // "Quote Total".
                                    this.RegisterCustomTotalValue(PropName, ID, TotVal, typeof(XJob), typeof(XQuote), "Quote Total");
                                }
                            }
						}
					}
                    
                    // The job cost is registered negated under the label "Job Total", with a null
                    // ID and null source type, and only when non-zero.
                    if (this.TotalStoredCostNativeCurrency != 0)
                    {
                        this.RegisterCustomTotalValue(PropName, null, -this.TotalStoredCostNativeCurrency, typeof(XJob), null, "Job Total");
                    }

                    // Example: 2000 - 1400 = 600; the result goes negative when the stored job
                    // cost exceeds the quoted sum.
                    this._Diff_QuoteCharge_JobCost_NativeCurrency = Val- this.TotalStoredCostNativeCurrency;
					this.Diff_QuoteCharge_JobCost_NativeCurrency_CACHED = true;
				}
				return this._Diff_QuoteCharge_JobCost_NativeCurrency;
			}
		}

        #endregion
    }
}
