/*
 * Adds the report-facing members of the job entity: attribute-mapped child collections of linker
 * rows and print records, plus computed company fields, totals, costs and profit that report lists
 * can show, group and aggregate. The four Effective*Linkers getters each merge three mapped source
 * lists in a fixed order. The money members form a chain: TotalMaterial, TotalTime and
 * TotalStoredCost sum or read values in job currency, the *NativeCurrency getters convert those
 * into the default currency, and the profit getters combine the converted totals. Most computed
 * getters memoize into a backing field guarded by a *_CACHED flag, so their inputs must be in
 * place before the first read.
 */
using static Garrora.ReportClasses.PropertyContainer;
using Garrora.Utilities;
using System.Collections.Generic;
using Core;
using Garrora.Data.X.Interfaces;
namespace Garrora.Data.X
{
	public partial class XJob : XBase, IXClassifications, Garrora.Interfaces.IHasCloudStatus, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument
	{
		// Alternative invoice linkers - for situations where your job has invoices against it but we are not able to link them via the LinkedQuote field on old version (e.g. unposted invoices)
		[XForeignKey("VInvoiceLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVInvoiceLinker> InvoiceLinkers1 { get; private set; }
		/// <summary>
		/// Same key pairing as InvoiceLinkers1 against a second linker source: the pipe-separated
		/// column list is paired position by position with the value list, so ForeignTable must
		/// equal the literal [Job] and ForeignID must equal this job's ID.
		/// </summary>
		[XForeignKey("VInvoiceLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVInvoiceLinker> InvoiceLinkers2 { get; private set; }

		// Default (first stored) + Alternative linkers

		public List<XVProjectLinker> EffectiveProjectLinkers
		{
			// Builds the list once and memoizes it: null when all three sources are null,
			// otherwise one new list holding ProjectLinkers, then ProjectLinkers1, then
			// ProjectLinkers2, with duplicates kept. Example: 2 default rows, ProjectLinkers1 null
			// and 1 row in ProjectLinkers2 give a list of 3 rows in that order.
			get
			{
				if (!EffectiveProjectLinkers_CACHED)
				{
					// Reset first so that a rebuild after the flag is cleared cannot return a list
					// from an earlier pass when every source is now null.
					_EffectiveProjectLinkers = null;

					// If the sources are empty lists rather than null, the result is an empty
					// list, not null, so callers must handle both outcomes.
					if (ProjectLinkers != null || ProjectLinkers1 != null || ProjectLinkers2 != null)
					{
						_EffectiveProjectLinkers = new List<XVProjectLinker>();

						if (ProjectLinkers != null)
						{
							_EffectiveProjectLinkers.AddRange(ProjectLinkers);
						}

						if (ProjectLinkers1 != null)
						{
							_EffectiveProjectLinkers.AddRange(ProjectLinkers1);
						}

						if (ProjectLinkers2 != null)
						{
							_EffectiveProjectLinkers.AddRange(ProjectLinkers2);
						}
					}

					// Set even when the result stays null, so a null answer is cached too and the
					// sources are not checked again until the flag is cleared.
					EffectiveProjectLinkers_CACHED = true;
				}

				// Returns the memoized list itself, so any change a caller makes to it is seen by
				// every later read.
				return _EffectiveProjectLinkers;
			}
		}

		// Default and original linker
		[XForeignKey("VProjectLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVProjectLinker> ProjectLinkers { get; private set; }
		[XForeignKey("VProjectLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVProjectLinker> ProjectLinkers1 { get; private set; }
		[XForeignKey("VProjectLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVProjectLinker> ProjectLinkers2 { get; private set; }

		// Default (first stored) + Alternative linkers

		public List<XVQuoteLinker> EffectiveQuoteLinkers
		{
			// Same merge-and-memoize scheme as EffectiveProjectLinkers, over QuoteLinkers,
			// QuoteLinkers1 and QuoteLinkers2 in that order.
			get
			{
				if (!EffectiveQuoteLinkers_CACHED)
				{
					_EffectiveQuoteLinkers = null;

					if (QuoteLinkers != null || QuoteLinkers1 != null || QuoteLinkers2 != null)
					{
						_EffectiveQuoteLinkers = new List<XVQuoteLinker>();

						if (QuoteLinkers != null)
						{
							_EffectiveQuoteLinkers.AddRange(QuoteLinkers);
						}

						if (QuoteLinkers1 != null)
						{
							_EffectiveQuoteLinkers.AddRange(QuoteLinkers1);
						}

						if (QuoteLinkers2 != null)
						{
							_EffectiveQuoteLinkers.AddRange(QuoteLinkers2);
						}
					}

					// Set whether or not a list was built, so later reads skip the three null
					// checks.
					EffectiveQuoteLinkers_CACHED = true;
				}

				return _EffectiveQuoteLinkers;
			}
		}

		// Default and original linker
		[XForeignKey("VQuoteLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVQuoteLinker> QuoteLinkers { get; private set; }
		// Linkers created by copying job
		[XForeignKey("VQuoteLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVQuoteLinker> QuoteLinkers1 { get; private set; }
		/// <summary>
		/// Second alternative quote mapping; its rows always come last in EffectiveQuoteLinkers.
		/// </summary>
		[XForeignKey("VQuoteLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVQuoteLinker> QuoteLinkers2 { get; private set; }

		// Default (first stored) + Alternative linkers

		public List<XVPOLinker> EffectivePOLinkers
		{
			// PO counterpart of the same scheme; rows from POLinkers always come before those from
			// POLinkers1 and POLinkers2.
			get
			{
				if (!EffectivePOLinkers_CACHED)
				{
					_EffectivePOLinkers = null;

					if (POLinkers != null || POLinkers1 != null || POLinkers2 != null)
					{
						_EffectivePOLinkers = new List<XVPOLinker>();

						if (POLinkers != null)
						{
							_EffectivePOLinkers.AddRange(POLinkers);
						}

						if (POLinkers1 != null)
						{
							_EffectivePOLinkers.AddRange(POLinkers1);
						}

						if (POLinkers2 != null)
						{
							_EffectivePOLinkers.AddRange(POLinkers2);
						}
					}

					EffectivePOLinkers_CACHED = true;
				}

				return _EffectivePOLinkers;
			}
		}

		// Default and original linker
		[XForeignKey("VPOLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPOLinker> POLinkers { get; private set; }
		// Linkers created by copying job
		[XForeignKey("VPOLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPOLinker> POLinkers1 { get; private set; }
		[XForeignKey("VPOLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPOLinker> POLinkers2 { get; private set; }
		/// <summary>
		/// The getter always returns 0; only the attributes carry information. They declare a
		/// dependency on POID of POLinkers under SQL Server and on POID of POLinkers1 and
		/// POLinkers2 under Access.
		/// </summary>
		[XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "POID")]
		[XPropertyDependency(eDatabaseType.Access, "POLinkers1", "POID")]
		[XPropertyDependency(eDatabaseType.Access, "POLinkers2", "POID")]
		public int POLinkers_POID
		{
			get
			{
				return 0;
			}
		}

		// Default (first stored) + Alternative linkers

		public List<XVPILinker> EffectivePILinkers
		{
			// PI counterpart of the same scheme, merging PILinkers, PILinkers1 and PILinkers2 in
			// that order.
			get
			{
				if (!EffectivePILinkers_CACHED)
				{
					_EffectivePILinkers = null;

					if (PILinkers != null || PILinkers1 != null || PILinkers2 != null)
					{
						_EffectivePILinkers = new List<XVPILinker>();

						if (PILinkers != null)
						{
							_EffectivePILinkers.AddRange(PILinkers);
						}

						if (PILinkers1 != null)
						{
							_EffectivePILinkers.AddRange(PILinkers1);
						}

						if (PILinkers2 != null)
						{
							_EffectivePILinkers.AddRange(PILinkers2);
						}
					}

					EffectivePILinkers_CACHED = true;
				}

				// Like the other merged lists, this result is stale if a source list changes after
				// the first read and the flag has not been cleared.
				return _EffectivePILinkers;
			}
		}

		// Default and original linker
		[XForeignKey("VPILinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPILinker> PILinkers { get; private set; }
		// Linkers created by copying job
		[XForeignKey("VPILinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPILinker> PILinkers1 { get; private set; }
		[XForeignKey("VPILinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
		public List<XVPILinker> PILinkers2 { get; private set; }

		/// <summary>
		/// Unlike the linker mappings this uses eXReadOption.Active, and it lists the columns in
		/// the opposite order (ForeignID, then ForeignTable) with the values swapped to match, so
		/// the pairing stays the same.
		/// </summary>
		[XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Job]", eXReadOption.Active, eXJoinType.LEFT, "")]
		public List<XPrintRecord> PrintRecords { get; private set; }

		#region ReportProperties

		[XGroupable]
		[GarroraReportOptions(true, false, "Company Address Reference")]
		[XPropertyDependency("Company", "MainAddressReference")]
		public string CompanyAddressReference
		{
			// Returns an empty string when Company is null, so grouping and display get a blank
			// value instead of a null reference exception.
			get
			{
				if (Company != null)
				{
					return Company.MainAddressReference;
				}
				return "";
			}
		}

		[XGroupable]
		[GarroraReportOptions(true, false, "Customer Account Manager")]
		[XPropertyDependency("Company", "AccountManagerFullName")]
		public string CompanyAccountManager
		{
			// Same null guard as CompanyAddressReference; the name itself is read from the
			// company's AccountManagerFullName.
			get
			{
				if (Company != null)
				{
					return Company.AccountManagerFullName;
				}
				return "";
			}
		}

		[XGroupable]
		[GarroraReportOptions(true, true, "Company")]
		[XPropertyDependency("Company", "DisplayName")]
		public string CompanyName
		{
			// Reads DisplayName of the main Company; InvoiceCompanyName and LocationCompanyName
			// read the same field from separate relations.
			get
			{
				if (Company != null)
				{
					return Company.DisplayName;
				}
				return "";
			}
		}

		[XGroupable]
		[GarroraReportOptions(true, true, "Company Main Contact")]
		[XPropertyDependency("Company", "MainContactName")]
		public string CompanyMainContactName
		{
			// Blank when Company is null; otherwise the company's MainContactName, passed through
			// unchanged.
			get
			{
				if (Company != null)
				{
					return Company.MainContactName;
				}
				return "";
			}
		}

		[XGroupable]
		[GarroraReportOptions(true, true, "Company (invoice)")]
		[XPropertyDependency("InvoiceCompany", "DisplayName")]
		public string InvoiceCompanyName
		{
			// Uses the InvoiceCompany relation, not Company, so this can differ from CompanyName;
			// it is blank when InvoiceCompany is null.
			get
			{
				if (InvoiceCompany != null)
				{
					return InvoiceCompany.DisplayName;
				}
				return "";
			}
		}

		[XGroupable]
		[GarroraReportOptions(true, true, "Company (location)")]
		[XPropertyDependency("LocationCompany", "DisplayName")]
		public string LocationCompanyName
		{
			// Uses the LocationCompany relation and is blank when it is null.
			get
			{
				if (LocationCompany != null)
				{
					return LocationCompany.DisplayName;
				}
				return "";
			}
		}

		[XGroupable]
		[GarroraReportOptions(true, true, "Company Account Code")]
		[XPropertyDependency("Company", "CustomerAccountCode")]
		public string CompanyAccountCode
		{
			// Blank when Company is null; otherwise the company's CustomerAccountCode.
			get
			{
				if (Company != null)
				{
					return Company.CustomerAccountCode;
				}
				return "";
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[GarroraReportOptions(true, true, "Profit", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("this", "TotalStoredNativeCurrency", "TotalStoredCostNativeCurrency")]
		public decimal ProfitStoredNativeCurrency
		{
			// Both operands are converted with the same currency inputs, and if either currency is
			// null both fall back to unconverted job-currency values, so the subtraction never
			// mixes currencies. Example: total 200, cost 150 gives 50.
			get
			{
				return TotalStoredNativeCurrency - TotalStoredCostNativeCurrency;
			}
		}

		[XAggregateFuntion(4, eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX)]
		[GarroraReportOptions(true, false, "Profit (%)", GarroraReportOptions.eDisplayFormat.Percent)]
		[XPropertyDependency("this", "TotalStoredNativeCurrency", "TotalStoredCostNativeCurrency")]
		public decimal? ProfitPercent
		{
			// Profit as a fraction of the converted total, shown with a percent format; it is
			// nullable so that a zero total yields no value instead of a misleading 0.
			get
			{
				// Guards the division below: dividing a decimal by zero throws
				// DivideByZeroException, so a zero total returns null.
				if (TotalStoredNativeCurrency == 0)
				{
					return null;
				}

				// Example: total 200 and cost 150 give 50 / 200 = 0.25, passed to Rounding.Round
				// with 4 as the precision argument.
				return Rounding.Round(ProfitStoredNativeCurrency / TotalStoredNativeCurrency, 4);
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalStored", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, true, "Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalStoredNativeCurrency
		{
			// Converts TotalStored from the job's Currency at the job's own ExchangeRate into the
			// DefaultCurrency at that currency's rate, then memoizes the result.
			get
			{
				if (!TotalStoredNativeCurrency_CACHED)
				{
					// Both currencies are needed for the conversion; if either is null the stored
					// total is used as it is, still in job currency.
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalStored, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalStoredNativeCurrency = TotalStored;
					}
					// Cached after the first read, so a later change to TotalStored, ExchangeRate
					// or either currency is not reflected until the flag is cleared.
					TotalStoredNativeCurrency_CACHED = true;
				}
				return _TotalStoredNativeCurrency;
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalGross", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, true, "Total (Gross)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalGrossStoredNativeCurrency
		{
			// Same conversion as TotalStoredNativeCurrency, applied to TotalGross and cached under
			// its own flag.
			get
			{
				if (!TotalGrossStoredNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalGrossStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalGross, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalGrossStoredNativeCurrency = TotalGross;
					}
					TotalGrossStoredNativeCurrency_CACHED = true;
				}
				return _TotalGrossStoredNativeCurrency;
			}
		}

		/// <summary>
		/// Set only through its private setter; the attribute ties it to a precached settings value
		/// that TotalStoredCost checks.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.Settings_XJobCalculateJobItemCostInsteadOfFastField)]
		public bool Setting_XJobCalculateJobItemCostInsteadOfFastField { get; private set; }

		[XPropertyDependency("this", "DatabaseType", "Cost", "Setting_XJobCalculateJobItemCostInsteadOfFastField")]
		[XGlobalSettingDependentPropertyDependency("JOBSHEET", "XJobCalculateJobItemCostInsteadOfFastField_v2", true, false, "JobItems", "CostTotal")]
		public decimal TotalStoredCost
		{
			// Either reads the stored Cost field or sums CostTotal over JobItems, depending on the
			// database type and the setting.
			get
			{
				// Access databases, or a false setting, always use the stored Cost; this early
				// return bypasses the cache, so TotalCost_CACHED only covers the summed path.
				if (DatabaseType == eDatabaseType.Access || !Setting_XJobCalculateJobItemCostInsteadOfFastField)
				{
					return Cost;
				}

				// The sum is computed once; later reads return it even if JobItems changes, until
				// the flag is cleared.
				if (!TotalCost_CACHED)
				{
					_TotalCost = 0;
					// A null JobItems leaves the total at 0 rather than throwing.
					if (JobItems != null)
					{
						foreach (XJobItem o in JobItems)
						{
							// Example: two items with CostTotal 10 and 25.5 give 35.5.
							_TotalCost += o.CostTotal;
						}
					}

					TotalCost_CACHED = true;
				}
				return _TotalCost;
			}
		}

		/// <summary>
		/// Mapped to the Cost column and used as the job's cost whenever TotalStoredCost does not
		/// sum the items.
		/// </summary>
		[XField("Cost")]
		public decimal Cost { get; private set; }

		[XPropertyDependency("this", "Currency", "TotalStoredCost")]
		[GarroraReportOptions(true, false, "Total Cost (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string TotalStoredCostFormatted
		{
			// Text form of TotalStoredCost in job currency, built once and cached as a string.
			get
			{
				if (!TotalStoredCostFormatted_CACHED)
				{
					if (Currency == null)
					{
						// Without a currency, the default decimal ToString is used, with no
						// currency display format.
						_TotalStoredCostFormatted = TotalStoredCost.ToString();
					}
					else
					{
						// Currency.DisplayFormat is passed as a standard .NET format string for
						// decimal.
						_TotalStoredCostFormatted = TotalStoredCost.ToString(Currency.DisplayFormat);
					}
					TotalStoredCostFormatted_CACHED = true;
				}
				return _TotalStoredCostFormatted;
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalStoredCost", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, true, "Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalStoredCostNativeCurrency
		{
			// Converts TotalStoredCost into the default currency with the same rules as
			// TotalStoredNativeCurrency, so Profit subtracts like for like.
			get
			{
				if (!TotalStoredCostNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalStoredCostNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalStoredCost, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalStoredCostNativeCurrency = TotalStoredCost;
					}
					TotalStoredCostNativeCurrency_CACHED = true;
				}
				return _TotalStoredCostNativeCurrency;
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalMaterialCost", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, false, "Total Materials Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalMaterialCostNativeCurrency
		{
			// Converts TotalMaterialCost into the default currency; it is unconverted when either
			// currency is null.
			get
			{
				if (!TotalMaterialCostNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalMaterialCostNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalMaterialCost, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalMaterialCostNativeCurrency = TotalMaterialCost;
					}
					TotalMaterialCostNativeCurrency_CACHED = true;
				}
				return _TotalMaterialCostNativeCurrency;
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalTimeCost", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, false, "Total Labour Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalTimeCostNativeCurrency
		{
			// Converts TotalTimeCost into the default currency and caches it under its own flag.
			get
			{
				if (!TotalTimeCostNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalTimeCostNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalTimeCost, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalTimeCostNativeCurrency = TotalTimeCost;
					}
					TotalTimeCostNativeCurrency_CACHED = true;
				}
				return _TotalTimeCostNativeCurrency;
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalMiscCost", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, false, "Total Misc Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalMiscCostNativeCurrency
		{
			// Converts TotalMiscCost into the default currency, falling back to the raw value when
			// either currency is null.
			get
			{
				if (!TotalMiscCostNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalMiscCostNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalMiscCost, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalMiscCostNativeCurrency = TotalMiscCost;
					}
					TotalMiscCostNativeCurrency_CACHED = true;
				}
				return _TotalMiscCostNativeCurrency;
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalMaterial", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, false, "Total Material", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalMaterialNativeCurrency
		{
			// Converts TotalMaterial (the sum of MATERIAL item totals) into the default currency.
			get
			{
				if (!TotalMaterialNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalMaterialNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalMaterial, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalMaterialNativeCurrency = TotalMaterial;
					}
					TotalMaterialNativeCurrency_CACHED = true;
				}
				return _TotalMaterialNativeCurrency;
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalTime", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, false, "Total Labour", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalTimeNativeCurrency
		{
			// Converts TotalTime (the sum of TIME item totals) into the default currency.
			get
			{
				if (!TotalTimeNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalTimeNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalTime, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalTimeNativeCurrency = TotalTime;
					}
					TotalTimeNativeCurrency_CACHED = true;
				}
				return _TotalTimeNativeCurrency;
			}
		}

		[XAggregateFuntion(eAggregateFunctionType.AVG, eAggregateFunctionType.MIN, eAggregateFunctionType.MAX, eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "ExchangeRate", "TotalMisc", "DefaultCurrency", "Currency")]
		[GarroraReportOptions(true, false, "Total Misc", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalMiscNativeCurrency
		{
			// Converts TotalMisc into the default currency under the same null-currency fallback.
			get
			{
				if (!TotalMiscNativeCurrency_CACHED)
				{
					if (Currency != null && DefaultCurrency != null)
					{
						_TotalMiscNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalMisc, Currency.ID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					else
					{
						_TotalMiscNativeCurrency = TotalMisc;
					}
					TotalMiscNativeCurrency_CACHED = true;
				}
				return _TotalMiscNativeCurrency;
			}
		}

		[XPropertyDependency("this", "Currency", "TotalMaterial")]
		[GarroraReportOptions(true, false, "Total Materials (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string TotalMaterialFormatted
		{
			// Text form of TotalMaterial in job currency, using Currency.DisplayFormat when a
			// currency is set.
			get
			{
				if (!TotalMaterialFormatted_CACHED)
				{
					if (Currency == null)
					{
						_TotalMaterialFormatted = TotalMaterial.ToString();
					}
					else
					{
						_TotalMaterialFormatted = TotalMaterial.ToString(Currency.DisplayFormat);
					}
					TotalMaterialFormatted_CACHED = true;
				}
				return _TotalMaterialFormatted;
			}
		}

		[XPropertyDependency("JobItems", "Total", "ItemType")]
		public decimal TotalMaterial
		{
			get
			{
				// Sums Total over items whose ItemType is exactly MATERIAL; the string comparison
				// is case sensitive, so other casings are skipped.
				if (!TotalMaterial_CACHED)
				{
					_TotalMaterial = 0;
					if (JobItems != null)
					{
						// Example: items MATERIAL 40, TIME 60 and MATERIAL 10 give 50.
						foreach (XJobItem o in JobItems.FindAll(o => o.ItemType == "MATERIAL"))
						{
							_TotalMaterial += o.Total;
						}
					}

					TotalMaterial_CACHED = true;
				}
				return _TotalMaterial;
			}
		}

		[GarroraReportOptions(true, false, "Travel Time")]
		[XPropertyDependency("JobItems", "TravelTime", "ItemType")]
		public decimal TotalTravelTime
		{
			get
			{
				// Sums TravelTime, not Total, and only over TIME items; a null JobItems gives 0.
				if (!TotalTravelTime_CACHED)
				{
					_TotalTravelTime = 0;
					if (JobItems != null)
					{
						// Example: TIME items with TravelTime 1.5 and 0.5 give 2, and MATERIAL
						// items add nothing even if they have TravelTime.
						foreach (XJobItem o in JobItems.FindAll(o => o.ItemType == "TIME"))
						{
							_TotalTravelTime += o.TravelTime;
						}
					}

					TotalTravelTime_CACHED = true;
				}
				return _TotalTravelTime;
			}
		}

		[XPropertyDependency("this", "Currency", "TotalTime")]
		[GarroraReportOptions(true, false, "Total Labour (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		public string TotalTimeFormatted
		{
			// Text form of TotalTime in job currency, cached after the first read.
			get
			{
				if (!TotalTimeFormatted_CACHED)
				{
					if (Currency == null)
					{
						_TotalTimeFormatted = TotalTime.ToString();
					}
					else
					{
						_TotalTimeFormatted = TotalTime.ToString(Currency.DisplayFormat);
					}
					TotalTimeFormatted_CACHED = true;
				}
				return _TotalTimeFormatted;
			}
		}

		[XPropertyDependency("JobItems", "Total", "ItemType")]
		public decimal TotalTime
		{
			get
			{
				// Sums Total over TIME items with the same exact ItemType match as TotalMaterial;
				// a null JobItems gives 0.
				if (!TotalTime_CACHED)
				{
					_TotalTime = 0;
					if (JobItems != null)
					{
						// Example: items TIME 60, MATERIAL 40 and TIME 15 give 75.
						foreach (XJobItem o in JobItems.FindAll(o => o.ItemType == "TIME"))
						{
							_TotalTime += o.Total;
						}
					}

					TotalTime_CACHED = true;
				}
				return _TotalTime;
			}
		}
		#endregion
	}
}
