/*
 * Builds per-job report values from the job's linked quotes, purchase orders, purchase invoices
 * and purchase credits: summed hours, joined reference strings, the latest invoice date, and money
 * totals converted into the job's DefaultCurrency. Each getter computes its value once, stores it
 * in a backing field and sets a matching _CACHED flag, so later reads return the stored result
 * until that flag is cleared elsewhere. The summing getters first ask CustomValueRegistered
 * whether an entry is already recorded under a fixed key, type and id. Only then do they add the
 * amount and pass it to RegisterCustomTotalValue, so those two calls must stay paired and in that
 * order. Totals start as null, so a job with no qualifying links yields null rather than zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
	public partial class XJob : XBase, IXClassifications, Garrora.Interfaces.IHasCloudStatus, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument
	{
		#region NON VIRTUAL COMPOUND PROPERTIES

		#region QUOTE linked
		/// <summary>
		/// Returns total hours taken from quote linkers
		/// </summary>
		[GarroraReportOptions(true, false, "Quote Total Hours", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] {
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM})
				]
		public decimal? QuoteTotalHours
		{
			// Sums QuoteTotalHours over EffectiveQuoteLinkers. For example, two linked quotes with
			// 3.5 and 2 hours, neither reported as registered, give 5.5, and 3.5 and 2 are
			// registered against their quote ids.
			get
			{
				// The flag is checked first so the linker walk and the registrations below run
				// only on the first read after the cache is cleared.
				if(!QuoteTotalHours_CACHED)
				{
					// Starts as null rather than zero, so an empty or missing linker list returns
					// null, which callers can tell apart from a real zero.
					decimal? total = null;

					if (EffectiveQuoteLinkers != null)
					{
						foreach (var linker in EffectiveQuoteLinkers)
						{
							decimal? value = linker.QuoteTotalHours;
							// Linkers whose hours are null are skipped entirely: they are neither
							// added nor registered.
							if (value != null)
							{
								// The key, typeof(XQuote) and this id form the lookup for
								// CustomValueRegistered. A quote reported as already registered
								// adds nothing to this total.
								int id = linker.QuoteID;
								string specialKey = "QuoteTotalHours";

								// If is not a custom value, increases the total
								if (!CustomValueRegistered(specialKey, typeof(XQuote), id))
								{
									// Increases the total
									value = linker.QuoteTotalHours;
									// value was checked for null above and reread from the same
									// linker, so .Value is read from a non-null value here.
									decimal price = value.Value;
									// total stays null until the first amount arrives, and later
									// amounts are added to it.
									if (total != null)
									{
										total += price;
									}
									else
									{
										total = price;
									}

									// Add as a custom value
									RegisterCustomTotalValue(specialKey, id, price, typeof(XJob), typeof(XQuote), string.Empty);
								}
							}
						}
					}

					// The result is stored and the flag is set even when it is null, so a null
					// result is cached too and not recomputed on the next read.
					_QuoteTotalHours = total;
					QuoteTotalHours_CACHED = true;
				}

				return _QuoteTotalHours;
			}
		}
		#endregion

		#region PO linked
		/// <summary>
		/// Returns poorder number from po linkers
		/// </summary>
		[GarroraReportOptions(true, false, "PO No")]
		[XGroupable]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "POLinkers.PurchaseOrder", new string[] { "PONumber" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "POLinkers1.PurchaseOrder", new string[] { "PONumber" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "POLinkers2.PurchaseOrder", new string[] { "PONumber" })]
		public string PONumber
		{
			// Joins the PONumber of each linked purchase order into one string, with
			// XBase.MULTIPLE_SEPARATOR between entries. For example, orders 101 and 105 give
			// "101", then the separator, then "105". Repeated numbers are kept, and the result is
			// an empty string when nothing is linked.
			get
			{
				if (!PONumber_CACHED)
				{
					StringBuilder sb = new StringBuilder();

					if (EffectivePOLinkers != null)
					{
						foreach (var linker in EffectivePOLinkers)
						{
							if (linker.PurchaseOrder != null)
							{
								// The first entry is detected by the builder still being empty and
								// is written without a separator. Every later entry is prefixed
								// with one, so the string never starts or ends with a separator.
								sb.Append((sb.Length == 0)
										? "" + linker.PurchaseOrder.PONumber.ToString()
										: XBase.MULTIPLE_SEPARATOR + linker.PurchaseOrder.PONumber.ToString());
							}
						}
					}

					_PONumber = sb.ToString();
					PONumber_CACHED = true;
				}
				return _PONumber;
			}
		}

		/// <summary>
		/// Returns total of poorders from po linkers
		/// </summary>
		[GarroraReportOptions(true, false, "PO Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] {
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM})
				]
		[XPropertyDependency("this", new string[] { "DefaultCurrency" })]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "POLinkers", new string[] { "POID" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "POLinkers1", new string[] { "POID" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "POLinkers2", new string[] { "POID" })]
		public decimal? POTotalNativeCurrency
		{
			// Sums the Total of each linked purchase order. Each Total is converted into the job's
			// DefaultCurrency when both currencies are known. The result is registered per order
			// id with typeof(XPurchaseOrder).
			get
			{
				if (!POTotalNativeCurrency_CACHED)
				{
					decimal? total = null;

					if (EffectivePOLinkers != null)
					{
						foreach (var linker in EffectivePOLinkers)
						{
							if (linker.PurchaseOrder != null)
							{
								// The order's id, not the linker, is what the registration check
								// and RegisterCustomTotalValue use.
								int id = linker.POID;
								string specialKey = "POTotalNativeCurrency";

								// If is not a custom value, increases the total
								if (!CustomValueRegistered(specialKey, typeof(XPurchaseOrder), id))
								{
									// Increases the total
									var exchangeRate = decimal.One;
									// A zero exchange rate on the order is replaced by 1, so
									// ConvertBetweenExchangeRates is never handed a zero source
									// rate.
									if (linker.PurchaseOrder.ExchangeRate != decimal.Zero)
									{
										exchangeRate = linker.PurchaseOrder.ExchangeRate;
									}

									decimal price;
									// When either the order or the job has no currency, the
									// order's Total is used unconverted. In that case amounts are
									// summed as they stand.
									if (linker.PurchaseOrder.Currency != null && DefaultCurrency != null)
									{
										price = Utils.ConvertBetweenExchangeRates(linker.PurchaseOrder.Total, linker.PurchaseOrder.Currency.ID, exchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
									}
									else
									{
										price = linker.PurchaseOrder.Total;
									}

									// total stays null until the first converted price arrives,
									// and later prices are added to it.
									if (total == null)
									{
										total = price;
									}
									else
									{
										total += price;
									}

									// Add as a custom value
									RegisterCustomTotalValue(specialKey, id, price, typeof(XJob), typeof(XPurchaseOrder), string.Empty);
								}
							}
						}
					}

					// The result is cached even when null, so an order list with nothing to add is
					// not walked again until the flag is cleared.
					_POTotalNativeCurrency = total;
					POTotalNativeCurrency_CACHED = true;
				}

				return _POTotalNativeCurrency;
			}
		}

		/// <summary>
		/// Returns total of poorder items for the linked purchase orders
		/// </summary>
		[GarroraReportOptions(true, false, "PO Linked Items Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] {
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM})
				]
		[XPropertyDependency("this", new string[] { "DefaultCurrency" })]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "POLinkers", new string[] { "POID" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "POLinkers1", new string[] { "POID" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "POLinkers2", new string[] { "POID" })]
		public decimal? LinkedPOItemsTotalNativeCurrency
		{
			// Sums purchase order item totals reached through each job item's
			// EffectivePOItemLinkers. Each item is converted like POTotalNativeCurrency, but per
			// item instead of per order. It is registered by POItemID with
			// typeof(XPurchaseOrderItem).
			get
			{
				if (!LinkedPOItemsTotalNativeCurrency_CACHED)
				{
					decimal? total = null;

					// A job with no JobItems leaves total null, even if purchase orders are linked
					// at job level.
					if (JobItems != null)
					{
						foreach (var item in JobItems)
						{
							if (item.EffectivePOItemLinkers != null)
							{
								foreach (XVPOItemLinker poitemLinker in item.EffectivePOItemLinkers)
								{
									// An item counts only when its purchase order is also among
									// this job's EffectivePOLinkers. A job item linked to an item
									// of an order that is not linked to the job itself is left
									// out.
									if (
										poitemLinker.PurchaseOrderItem != null
										&& poitemLinker.PurchaseOrderItem.PurchaseOrder != null
										&& EffectivePOLinkers != null
										&& EffectivePOLinkers.Exists(o => o.POID == poitemLinker.PurchaseOrderItem.PurchaseOrderID)
										)
									{
										// Keyed on the item linker's POItemID, so two items of the
										// same order are registered and added separately.
										int id = poitemLinker.POItemID;
										string specialKey = "LinkedPOItemsTotalNativeCurrency";

										// If is not a custom value, increases the total
										if (!CustomValueRegistered(specialKey, typeof(XPurchaseOrderItem), id))
										{
											// Increases the total
											var exchangeRate = decimal.One;
											// The rate and currency are taken from the item's
											// parent order. A zero rate falls back to 1, as for
											// whole orders.
											if (poitemLinker.PurchaseOrderItem.PurchaseOrder.ExchangeRate != decimal.Zero)
											{
												exchangeRate = poitemLinker.PurchaseOrderItem.PurchaseOrder.ExchangeRate;
											}

											decimal price;
											// When the parent order or the job has no currency,
											// the item's Total is used unconverted.
											if (poitemLinker.PurchaseOrderItem.PurchaseOrder.Currency != null && DefaultCurrency != null)
											{
												price = Utils.ConvertBetweenExchangeRates(poitemLinker.PurchaseOrderItem.Total, poitemLinker.PurchaseOrderItem.PurchaseOrder.Currency.ID, exchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
											}
											else
											{
												price = poitemLinker.PurchaseOrderItem.Total;
											}

											if (total != null)
											{
												total += price;
											}
											else
											{
												total = price;
											}

											// Add as a custom value
											RegisterCustomTotalValue(specialKey, id, price, typeof(XJob), typeof(XPurchaseOrderItem), string.Empty);
										}
									}
								}
							}
						}
					}

					// The result is cached, null included, until
					// LinkedPOItemsTotalNativeCurrency_CACHED is cleared.
					_LinkedPOItemsTotalNativeCurrency = total;
					LinkedPOItemsTotalNativeCurrency_CACHED = true;
				}

				return _LinkedPOItemsTotalNativeCurrency;
			}
		}
		#endregion

		#region PI linked
		/// <summary>
		/// Returns latest PI date from PI linkers
		/// </summary>
		[GarroraReportOptions(true, false, "PI Date")]
		public DateTime? PIDate
		{
			// Returns the latest calendar date among the linked purchase invoices' PIInvoiceDate
			// values, with the time of day dropped. For example, invoices dated the 3rd at 14:00
			// and the 17th at 09:30 give the 17th at midnight.
			get
			{
				if (!PIDate_CACHED)
				{
					// _PIDate is reset only inside this branch. When EffectivePILinkers is null
					// the field is left as it is, and the flag is still set below.
					if (EffectivePILinkers != null)
					{
						_PIDate = null;
						
						// Holds each distinct date once. Removing duplicates does not change the
						// result, which is the maximum.
						List<DateTime> dates = new List<DateTime>();
						foreach (var linker in EffectivePILinkers)
						{
							if (linker.PIInvoiceDate.HasValue)
							{
								if (!dates.Contains(linker.PIInvoiceDate.Value.Date))
								{
									dates.Add(linker.PIInvoiceDate.Value.Date);
								}
							}
						}

						if (dates.Count > 0)
						{
							// Sorting newest first and taking the first entry yields the latest
							// date. The count check above keeps First from throwing on an empty
							// list.
							_PIDate = dates.OrderByDescending(o => o).First();
						}
					}
					PIDate_CACHED = true;
				}
				return _PIDate;
			}
		}

		/// <summary>
		/// Returns pi invoice ref from PI linkers
		/// </summary>
		[GarroraReportOptions(true, false, "PI Invoice Ref")]
		[XGroupable]
		public string PIInvoiceRef
		{
			// Joins the InvoiceRef of each linked purchase invoice with XBase.MULTIPLE_SEPARATOR.
			// The first entry has no prefix, and the result is an empty string when no reference
			// qualifies.
			get
			{
				if (!PIInvoiceRef_CACHED)
				{
					StringBuilder sb = new StringBuilder();

					if (EffectivePILinkers != null)
					{
						foreach (var linker in EffectivePILinkers)
						{
							if (linker.PurchaseInvoice != null)
							{
								// Null or empty references are skipped, so they leave no empty
								// slot between separators.
								if (!string.IsNullOrEmpty(linker.PurchaseInvoice.InvoiceRef))
								{
									// The builder's length, not the loop position, decides whether
									// a separator is needed. A skipped first linker therefore does
									// not cause a leading separator.
									sb.Append(sb.Length == 0
										? linker.PurchaseInvoice.InvoiceRef
										: XBase.MULTIPLE_SEPARATOR + linker.PurchaseInvoice.InvoiceRef);
								}
							}
						}
					}

					_PIInvoiceRef = sb.ToString();
					PIInvoiceRef_CACHED = true;
				}
				return _PIInvoiceRef;
			}
		}
		/// <summary>
		/// Returns total of purchase invoice from PI linkers
		/// </summary>
		[GarroraReportOptions(true, false, "PI Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] {
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM})
				]
		[XPropertyDependency("this", new string[] { "DefaultCurrency" })]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PIID" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PIID" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PIID" })]
		public decimal? PITotalNativeCurrency
		{
			// Sums the Total of each linked purchase invoice in the job's DefaultCurrency, in the
			// same way as POTotalNativeCurrency. The check and registration use PIID with
			// typeof(XPurchaseInvoice).
			get
			{
				if (!PITotalNativeCurrency_CACHED)
				{
					decimal? total = null;

					if (EffectivePILinkers != null)
					{
						foreach (var linker in EffectivePILinkers)
						{
							if (linker.PurchaseInvoice != null)
							{
								// The invoice's PIID, not the linker, is used for the registration
								// lookup.
								int id = linker.PIID;
								string specialKey = "PITotalNativeCurrency";

								// If is not a custom value, increases the total
								if (!CustomValueRegistered(specialKey, typeof(XPurchaseInvoice), id))
								{
									// Increases the total
									var exchangeRate = decimal.One;
									// A zero exchange rate on the invoice is replaced by 1 before
									// conversion.
									if (linker.PurchaseInvoice.ExchangeRate != decimal.Zero)
									{
										exchangeRate = linker.PurchaseInvoice.ExchangeRate;
									}

									decimal price;
									// Without a currency on both the invoice and the job, the
									// invoice Total is added unconverted.
									if (linker.PurchaseInvoice.Currency != null && DefaultCurrency != null)
									{
										price = Utils.ConvertBetweenExchangeRates(linker.PurchaseInvoice.Total, linker.PurchaseInvoice.Currency.ID, exchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
									}
									else
									{
										price = linker.PurchaseInvoice.Total;
									}

									// total stays null until the first invoice is added.
									if (total == null)
									{
										total = price;
									}
									else
									{
										total += price;
									}

									// Add as a custom value
									RegisterCustomTotalValue(specialKey, id, price, typeof(XJob), typeof(XPurchaseInvoice), string.Empty);
								}
							}
						}
					}

					_PITotalNativeCurrency = total;
					PITotalNativeCurrency_CACHED = true;
				}

				return _PITotalNativeCurrency;
			}
		}

		/// <summary>
		/// Returns total of purchase credit from PI linkers
		/// </summary>
		[GarroraReportOptions(true, false, "PC Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] {
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM})
				]
		public decimal? PCTotalNativeCurrency
		{
			// Sums the stored native-currency net totals of purchase credits reached through the
			// job's purchase invoices. Unlike the totals above, it accumulates straight into the
			// backing field.
			get
			{
				if (!PCTotalNativeCurrency_CACHED)
				{
					// The field is reset to null first. Otherwise a recomputation after the flag
					// is cleared would add onto the previous result.
					_PCTotalNativeCurrency = null;

					if (EffectivePILinkers != null)
					{
						foreach (var linker in EffectivePILinkers)
						{
							// An invoice's credits are visited only when its linker reports a
							// non-null PITotalCreditNettNativeCurrency and the invoice has a
							// credit linker list.
							if ((linker.PITotalCreditNettNativeCurrency != null)
								&& (linker.PurchaseInvoice.EffectivePurchaseCreditLinkers != null))
							{
								foreach (var creditLinker in linker.PurchaseInvoice.EffectivePurchaseCreditLinkers)
								{
									// The stored amount is already in native currency, so no
									// exchange-rate conversion is applied here.
									if (creditLinker.TotalNettStoredNativeCurrency != null)
									{
										// The check and registration use the credit's
										// PurchaseCreditID with typeof(XPurchaseCredit), not the
										// invoice's id.
										int id = creditLinker.PurchaseCreditID;
										string specialKey = "PCTotalNativeCurrency";

										// If is not a custom value, increases the total
										if (!CustomValueRegistered(specialKey, typeof(XPurchaseCredit), id))
										{
											// Increases the total
											decimal price = creditLinker.TotalNettStoredNativeCurrency.Value;
											
											// The property accumulates the positive amount, while
											// RegisterCustomTotalValue below receives it negated.
											// For example, credits of 40 and 10 make the property
											// 50 and register -40 and -10.
											if (_PCTotalNativeCurrency != null)
											{
												_PCTotalNativeCurrency += price;
											}
											else
											{
												_PCTotalNativeCurrency = price;
											}

											// Add as a custom value - MINUS VALUE
											RegisterCustomTotalValue(specialKey, id, -1 * price, typeof(XJob), typeof(XPurchaseCredit), string.Empty);

										}
									}
								}
							}
						}
					}

					// The flag is set even when nothing was found, so a null result is cached as
					// well.
					PCTotalNativeCurrency_CACHED = true;
				}

				return _PCTotalNativeCurrency;
			}
		}

		/// <summary>
		/// Returns total gross of purchase credit from PI linkers
		/// </summary>
		[GarroraReportOptions(true, false, "PC Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] {
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM})
				]
		public decimal? PCTotalGrossNativeCurrency
		{
			// Same walk as PCTotalNativeCurrency, but summing each credit's stored gross
			// native-currency total. The backing field is reset first for the same reason.
			get
			{
				if (!PCTotalGrossNativeCurrency_CACHED)
				{
					_PCTotalGrossNativeCurrency = null;

					if (EffectivePILinkers != null)
					{
						foreach (var linker in EffectivePILinkers)
						{
							// Gated on the linker's PITotalCreditGrossNativeCurrency rather than
							// the net figure. An invoice can therefore contribute here and not to
							// the net total, or the reverse.
							if ((linker.PITotalCreditGrossNativeCurrency != null)
								&& (linker.PurchaseInvoice.EffectivePurchaseCreditLinkers != null))
							{
								foreach (var creditLinker in linker.PurchaseInvoice.EffectivePurchaseCreditLinkers)
								{
									if (creditLinker.TotalGrossStoredNativeCurrency != null)
									{
										int id = creditLinker.PurchaseCreditID;
										string specialKey = "PCTotalGrossNativeCurrency";

										// If is not a custom value, increases the total
										if (!CustomValueRegistered(specialKey, typeof(XPurchaseCredit), id))
										{
											// Increases the total
											decimal price = creditLinker.TotalGrossStoredNativeCurrency.Value;

											// The positive gross amount is summed into the
											// property, while the registration below records it
											// negated.
											if (_PCTotalGrossNativeCurrency != null)
											{
												_PCTotalGrossNativeCurrency += price;
											}
											else
											{
												_PCTotalGrossNativeCurrency = price;
											}

											// Add as a custom value - MINUS VALUE
											RegisterCustomTotalValue(specialKey, id, -1 * price, typeof(XJob), typeof(XPurchaseCredit), string.Empty);

										}
									}
								}
							}
						}
					}

					// A null result is cached too, until the flag is cleared.
					PCTotalGrossNativeCurrency_CACHED = true;
				}

				return _PCTotalGrossNativeCurrency;
			}
		}

		/// <summary>
		/// Returns total tax of purchase credit from PI linkers
		/// </summary>
		[GarroraReportOptions(true, false, "PC Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] {
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM})
				]
		public decimal? PCTotalTaxNativeCurrency
		{
			// Same walk as PCTotalNativeCurrency, summing each credit's stored tax native-currency
			// total into the backing field after resetting it.
			get
			{
				if (!PCTotalTaxNativeCurrency_CACHED)
				{
					_PCTotalTaxNativeCurrency = null;

					if (EffectivePILinkers != null)
					{
						foreach (var linker in EffectivePILinkers)
						{
							// Gated on the linker's PITotalCreditTaxNativeCurrency being non-null
							// and the invoice having credit linkers.
							if ((linker.PITotalCreditTaxNativeCurrency != null)
								&& (linker.PurchaseInvoice.EffectivePurchaseCreditLinkers != null))
							{
								foreach (var creditLinker in linker.PurchaseInvoice.EffectivePurchaseCreditLinkers)
								{
									if (creditLinker.TotalTaxStoredNativeCurrency != null)
									{
										int id = creditLinker.PurchaseCreditID;
										string specialKey = "PCTotalTaxNativeCurrency";

										// If is not a custom value, increases the total
										if (!CustomValueRegistered(specialKey, typeof(XPurchaseCredit), id))
										{
											// Increases the total
											decimal price = creditLinker.TotalTaxStoredNativeCurrency.Value;

											// The positive tax amount is summed here, and its
											// negation is registered below under the credit's id.
											if (_PCTotalTaxNativeCurrency != null)
											{
												_PCTotalTaxNativeCurrency += price;
											}
											else
											{
												_PCTotalTaxNativeCurrency = price;
											}

											// Add as a custom value - MINUS VALUE
											RegisterCustomTotalValue(specialKey, id, -1 * price, typeof(XJob), typeof(XPurchaseCredit), string.Empty);

										}
									}
								}
							}
						}
					}

					PCTotalTaxNativeCurrency_CACHED = true;
				}

				return _PCTotalTaxNativeCurrency;
			}
		}

		/// <summary>
		/// Returns total of purchase invoice items for the linked purchase invoices
		/// </summary>
		[GarroraReportOptions(true, false, "PI Linked Items Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] {
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX,
				Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM})
				]
		[XPropertyDependency("this", new string[] { "DefaultCurrency" })]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PIID" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PIID" })]
		[XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PIID" })]
		public decimal? LinkedPIItemsTotalNativeCurrency
		{
			// Sums linked purchase invoice item totals in the job's DefaultCurrency, net of
			// purchase credit items linked directly to each invoice item. Each invoice item is
			// registered by PIItemID with typeof(XPurchaseInvoiceItem).
			get
			{
				if (!LinkedPIItemsTotalNativeCurrency_CACHED)
				{
					decimal? total = null;

					if (JobItems != null)
					{
						foreach (var item in JobItems)
						{
							if (item.EffectivePIItemLinkers != null)
							{
								foreach (XVPIItemLinker piitemLinker in item.EffectivePIItemLinkers)
								{
									// An item counts only when its purchase invoice is also among
									// this job's EffectivePILinkers, mirroring the filter in
									// LinkedPOItemsTotalNativeCurrency.
									if (
										piitemLinker.PurchaseInvoiceItem != null
										&& piitemLinker.PurchaseInvoiceItem.PurchaseInvoice != null
										&& EffectivePILinkers != null
										&& EffectivePILinkers.Exists(o => o.PIID == piitemLinker.PurchaseInvoiceItem.PurchaseInvoiceID)
										)
									{
										// Keyed on the item linker's PIItemID, so separate items
										// of one invoice each add their own amount.
										int id = piitemLinker.PIItemID;
										string specialKey = "LinkedPIItemsTotalNativeCurrency";

										// If is not a custom value, increases the total
										if (!CustomValueRegistered(specialKey, typeof(XPurchaseInvoiceItem), id))
										{
											// Increases the total
											var exchangeRate = decimal.One;
											// The rate and currency come from the item's parent
											// invoice. A zero rate falls back to 1.
											if (piitemLinker.PurchaseInvoiceItem.PurchaseInvoice.ExchangeRate != decimal.Zero)
											{
												exchangeRate = piitemLinker.PurchaseInvoiceItem.PurchaseInvoice.ExchangeRate;
											}

											decimal price;
											if (piitemLinker.PurchaseInvoiceItem.PurchaseInvoice.Currency != null && DefaultCurrency != null)
											{
												price = Utils.ConvertBetweenExchangeRates(piitemLinker.PurchaseInvoiceItem.Total, piitemLinker.PurchaseInvoiceItem.PurchaseInvoice.Currency.ID, exchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
											}
											else
											{
												price = piitemLinker.PurchaseInvoiceItem.Total;
											}

											if (total != null)
											{
												total += price;
											}
											else
											{
												total = price;
											}

											// Add as a custom value
											RegisterCustomTotalValue(specialKey, id, price, typeof(XJob), typeof(XPurchaseInvoiceItem), string.Empty);

											// INTERESTING question: Item linked to purchase invoice
											// may also be linked to the purchase credit itempr directly
											// how do we cope with this?

											// Credited things like shipping costs are not
											// to be included in the info list

											// Will try to see if we can access the previous value
											// and reduce from it if so, otherwise stays the same
											if (piitemLinker.PurchaseInvoiceItem.EffectivePCItemLinkers != null)
											{
												// Each credit item linked to this invoice item is
												// converted and subtracted. For example, an invoice
												// item of 100 with a linked credit item of 30
												// contributes 70. These credit items are not checked
												// with CustomValueRegistered.
												foreach (XVPCItemLinker pcitemLinkser in piitemLinker.PurchaseInvoiceItem.EffectivePCItemLinkers)
												{
													if (pcitemLinkser.PurchaseCreditItem != null)
													{
														// Increases the total
														decimal pcPrice;
														var pcExchangeRate = decimal.One;
														// The credit's rate falls back to 1 when
														// PurchaseCredit is missing or its rate is zero.
														if (pcitemLinkser.PurchaseCreditItem.PurchaseCredit != null && pcitemLinkser.PurchaseCreditItem.PurchaseCredit.ExchangeRate != decimal.Zero)
														{
															pcExchangeRate = pcitemLinkser.PurchaseCreditItem.PurchaseCredit.ExchangeRate;
														}
														// With no PurchaseCredit, no credit currency or no
														// DefaultCurrency, the credit item's Total is
														// subtracted unconverted.
														if (pcitemLinkser.PurchaseCreditItem.PurchaseCredit != null && pcitemLinkser.PurchaseCreditItem.PurchaseCredit.Currency != null && DefaultCurrency != null)
														{
															pcPrice = Utils.ConvertBetweenExchangeRates(pcitemLinkser.PurchaseCreditItem.Total, pcitemLinkser.PurchaseCreditItem.PurchaseCredit.Currency.ID, pcExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
														}
														else
														{
															pcPrice = pcitemLinkser.PurchaseCreditItem.Total;
														}

														// total is non-null here, because the invoice item's
														// price was just added to it. The credit item's
														// price is then registered positive, under the same
														// key and invoice item id, but with
														// typeof(XPurchaseCreditItem) as the source type.
														total -= pcPrice;

														// Add as a custom value
														RegisterCustomTotalValue(specialKey, id, pcPrice, typeof(XJob), typeof(XPurchaseCreditItem), string.Empty);
													}
												}
											}

										}
									}
								}
							}
						}
					}

					// The result is cached, null included. A credited amount larger than the
					// invoice amount leaves a negative total.
					_LinkedPIItemsTotalNativeCurrency = total;
					LinkedPIItemsTotalNativeCurrency_CACHED = true;
				}

				return _LinkedPIItemsTotalNativeCurrency;
			}
		}
		#endregion

		#endregion
	}
}
