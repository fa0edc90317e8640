/*
 * Computes a quote's money totals and loads its linked records on demand. Labour, misc and
 * material totals sum the Total or CostTotal of lines not flagged InMemoryDeleted. Nett, tax,
 * gross and profit build on those sums, and every "Native" variant passes its value through
 * Utils.ConvertBetweenExchangeRates, from the quote's currency ID and rate to the default
 * currency's ID and rate. Most setters run propertyChangeChecks first and call
 * afterPropertyChanged only after the field is written. The company, invoices, orders, jobs and
 * enquiries are fetched once and held behind _CACHED flags; the Clear methods reset some of those
 * flags so the next read fetches again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using Garrora.Utilities;
using System.Linq;
using Core.Exceptions;
using Garrora.Attributes;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public partial class TQuote : TBase,
                                IHasNotes,
                                IHasDocuments,
                                IHasClassifications,
                                IIsLinkable,
                                IHasActionLists,
                                IBase,
                                IHasSalesProcess,
                                IHasRates,
                                IHasCostRates,
                                IHasItems,
                                IHasMaterialItems,
                                IHasTimeItems,
                                IHasMiscItems,
                                IHasCurrency,
                                IHasCompany,
                                IHasUserLocationAddress,
                                IHasSalesOrders,
                                IHasJobSheets,
                                IHasInvoices,
                                IObjectLinkDescription,
                                IHasProjects,
                                IHasCalloutCharge,
                                IHasDefaultDate,
                                IHasPurchaseOrders,
                                IHasGroupedItems,
                                IIsGenericSearchable,
                                IPrintable,
                                IHasSalesEnquiries,
                                IHasCalls,
                                IRemoteCustomerIsolation,
                                IRemoteSiteIsolation,
                                IHasItemNumber,
                                IHasEquipmentLinks,
                                IHasEquipment,
                                IHasHistory,
                                ISupportsPropertyChangeNotificationsV2,
                                IHasPCNCalculatedFields,
                                IHasTemplates
    {
        #region Properties

        #region Attributes

        // Maps to the OurRef database column. The setter writes the field only when
        // propertyChangeChecks returns true, then passes afterPropertyChanged the name from
        // MethodBase.GetCurrentMethod. For a property setter that name is "set_OurRef", not
        // "OurRef". The other guarded setters in this file follow the same pattern.
        [Garrora.Attributes.ObjectTree("Our Ref", "",
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(string), "Our Ref", "OurRef")]
        [DatabaseFieldName("OurRef")]
        [GarroraReportOptions(true, true, "Our Ref")]
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.Plain, false)]
        public string OurRef { get { return _OurRef; } set { if (propertyChangeChecks(this, _OurRef, value, "OurRef")) { _OurRef = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

        // Besides its own setter, this is written by the ExchangeRate setter, which sets it to
        // today through this property. The Currency setter also writes it, copying the currency's
        // RateDate straight into the field.
        [GarroraReportOptions(true, false, "Exchange Rate Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime ExchangeRateDate
        {
            get
            {
                return _ExchangeRateDate;
            }
            set
            {
                if (propertyChangeChecks(this, _ExchangeRateDate, value, "ExchangeRateDate"))
                {
                    _ExchangeRateDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TClassificationContainer ClassificationContainer
        {
            get
            {
                // The debug call runs on every read, before the cache flag is checked.
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TQuote.ClassificationContainer");
                if (ClassificationContainer_CACHED)
                {
                    return _ClassificationContainer;
                }
                else
                {
                    // The container is built with the _ID current at the first read. Later reads
                    // return this same instance until ClassificationContainer_CACHED is cleared,
                    // even if _ID has changed since.
                    _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Quote, _ID);
                    ClassificationContainer_CACHED = true;
                    return _ClassificationContainer;
                }
            }
        }

        public eClassificationTableName ClassificationTable
        {
            get
            {
                // Fixed to the Quote table, matching the table name passed when
                // ClassificationContainer is built.
                return eClassificationTableName.Quote;
            }
        }

        public List<eClassificationTableName> ExtraClassificationTables
        {
            get
            {
                // A fresh empty list is returned on every read, so anything a caller adds to it is
                // not kept by the quote.
                return new List<eClassificationTableName>();
            }
        }

        [GarroraReportOptions(true, false, "Exchange Rate")]
        public decimal ExchangeRate
        {
            get
            {
                return _ExchangeRate;
            }
            set
            {
                if (propertyChangeChecks(this, _ExchangeRate, value, "ExchangeRate"))
                {
                    _ExchangeRate = value;
                    // have to do this to change the date as well
                    ExchangeRateDate = DateTime.Today;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal TotalStoredNativeCurrency_IfActive
        {
            get
            {
                // An inactive quote reports 0 here; an active one reports the stored total
                // converted to the default currency. The alternative-currency variant below uses
                // the same rule.
                if (Active)
                {
                    return TotalStoredNativeCurrency;
                }
                else
                {
                    return 0;
                }
            }
        }

        public decimal TotalStoredAlternativeCurrency_IfActive
        {
            get
            {
                if (Active)
                {
                    return TotalStoredAlternativeCurrency;
                }
                else
                {
                    return 0;
                }
            }
        }

        // The stored total is read straight from the field. Nothing in this file recomputes it
        // from the lines, so it can differ from TotalNettCalculated or TotalGrossCalculated.
        public decimal TotalStored { get { return this._TotalStored; } }

        [Garrora.Attributes.ObjectTree("Total (Native)", "",
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(Decimal), GarroraReportOptions.eDisplayFormat.Money, "Total (Native)", "TotalStoredNativeCurrency")]
        [GarroraReportOptions(true, true, "Total (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalStoredNativeCurrency
        {
            get
            {
                // The source currency is taken from _CurrencyID and the source rate through
                // ExchangeRate. The target is the default currency's ID and its current rate.
                return Utils.ConvertBetweenExchangeRates(this._TotalStored, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        public decimal TotalStoredAlternativeCurrency
        {
            get
            {
                // With no alternative list currency set, the result is 0 rather than a conversion.
                if (AlternativeListCurrency == null)
                {
                    return 0;
                }

                // A positive AlternativeListCurrencyRate overrides the alternative currency's own
                // rate. A rate of 0 or below falls back to AlternativeListCurrency.ExchangeRate.
                // For example, a rate of 0 converts at whatever rate the currency object itself
                // holds.
                if (AlternativeListCurrencyRate > 0)
                {
                    return Utils.ConvertBetweenExchangeRates(TotalStored, CurrencyID, ExchangeRate, AlternativeListCurrency.ID, AlternativeListCurrencyRate);
                }
                else
                {
                    return Utils.ConvertBetweenExchangeRates(TotalStored, CurrencyID, ExchangeRate, AlternativeListCurrency.ID, AlternativeListCurrency.ExchangeRate);
                }

            }
        }

        [Garrora.Attributes.ObjectTree("Total Labour (Native)", "",
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Labour (Native)", "TotalTimesNativeCurrency")]
        [GarroraReportOptions(true, true, "Total Labour (Native)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalTimesNativeCurrency
        {
            get
            {
                // Converts the labour sell total, still in the quote's currency, to the default
                // currency.
                return Utils.ConvertBetweenExchangeRates(this.TotalTimes, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [GarroraReportOptions(true, false, "Total Labour", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalTimesFormatted { get { return this.TotalTimes.ToString(this.Currency.DisplayFormat); } }

        public decimal TotalTimes
        {
            get
            {
                Decimal TotalTimes = 0;
                // Lines flagged InMemoryDeleted are still held in Times_IncludingDeleted, so this
                // filter is what keeps them out of the sum. An empty list gives 0.
                List<TQuoteItem> items = this.Times_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                foreach (TQuoteItem i in items)
                {
                    TotalTimes += i.Total;
                }

                return TotalTimes;
            }
        }

        [Garrora.Attributes.ObjectTree("Total Hours Duration", "",
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Decimal2)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Decimal2, "Total Hours Duration", "TotalHours")]
        [GarroraReportOptions(true, false, "Total Hours Duration")]

        public decimal TotalHours
        {
            get
            {
                var totalTimes = 0.0m;
                // Unlike TotalTimes, this filter also requires ItemType Time. A line of another
                // type in Times_IncludingDeleted therefore adds to labour money but not to hours.
                // Two time lines of 1.5 and 2.25 hours give 3.75.
                List<TQuoteItem> items = Times_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false && o.ItemType == eItemType.Time);

                foreach(var item in items)
                {
                    totalTimes += item.HoursDurationDecimal;
                }

                return totalTimes;
            }
        }

        [Garrora.Attributes.ObjectTree("Total Labour Cost (Native)", "",
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Labour Cost (Native)", "TotalTimesCostNativeCurrency")]
        [GarroraReportOptions(true, true, "Total Labour Cost (Native)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalTimesCostNativeCurrency
        {
            get
            {
                // Converts the labour cost sum, not the sell total, to the default currency.
                return Utils.ConvertBetweenExchangeRates(this.TotalTimesCost, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }
        [GarroraReportOptions(true, false, "Total Labour Cost", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalTimesCostFormatted { get { return this.TotalTimesCost.ToString(this.Currency.DisplayFormat); } }
        public decimal TotalTimesCost
        {
            get
            {
                Decimal TotalTimes = 0;
                // Uses the same filter as TotalTimes but sums CostTotal, giving labour at cost in
                // the quote's currency.
                List<TQuoteItem> items = this.Times_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                foreach (TQuoteItem i in items)
                {
                    TotalTimes += i.CostTotal;
                }

                return TotalTimes;
            }
        }

        [Garrora.Attributes.ObjectTree("Total Misc (Native)", "",
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Misc (Native)", "TotalMiscNativeCurrency")]
        [GarroraReportOptions(true, true, "Total Misc (Native)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalMiscNativeCurrency
        {
            get
            {
                // Converts the misc sell total from the quote's currency and rate to the default
                // currency.
                return Utils.ConvertBetweenExchangeRates(this.TotalMisc, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [GarroraReportOptions(true, false, "Total Misc", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalMiscFormatted { get { return this.TotalMisc.ToString(this.Currency.DisplayFormat); } }
        public decimal TotalMisc
        {
            get
            {
                Decimal TotalMisc = 0;
                // Sums Total over misc lines not flagged InMemoryDeleted; no lines gives 0.
                List<TQuoteItem> items = this.Misc_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                foreach (TQuoteItem i in items)
                {
                    TotalMisc += i.Total;
                }

                return TotalMisc;
            }
        }

        [Garrora.Attributes.ObjectTree("Total Misc Cost (Native)", "",
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Misc Cost (Native)", "TotalMiscCostNativeCurrency")]
        [GarroraReportOptions(true, true, "Total Misc Cost (Native)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalMiscCostNativeCurrency
        {
            get
            {
                // Converts the misc cost total, not the sell total, to the default currency.
                return Utils.ConvertBetweenExchangeRates(this.TotalMiscCost, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [GarroraReportOptions(true, false, "Total Misc Cost", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalMiscCostFormatted { get { return this.TotalMiscCost.ToString(this.Currency.DisplayFormat); } }

        public decimal TotalMiscCost
        {
            get
            {
                Decimal TotalMisc = 0;
                // Uses the same filter as TotalMisc but adds CostTotal instead of Total.
                List<TQuoteItem> items = this.Misc_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                foreach (TQuoteItem i in items)
                {
                    TotalMisc += i.CostTotal;
                }

                return TotalMisc;
            }
        }

        [Garrora.Attributes.ObjectTree("Total Materials (Native)", "", 
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Materials (Native)", "TotalMaterialsNativeCurrency")]
        [GarroraReportOptions(true, true, "Total Materials (Native)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalMaterialsNativeCurrency
        {
            get
            {
                // Converts the materials sell total from the quote's currency to the default
                // currency.
                return Utils.ConvertBetweenExchangeRates(this.TotalMaterials, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [GarroraReportOptions(true, false, "Total Materials", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalMaterialsFormatted { get { return this.TotalMaterials.ToString(this.Currency.DisplayFormat); } }

        public decimal TotalMaterials
        {
            get
            {
                Decimal TotalMaterials = 0;
                // Sums Total over material lines not flagged InMemoryDeleted; an empty list gives
                // 0.
                List<TQuoteItem> items = this.Materials_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                foreach (TQuoteItem i in items)
                {
                    TotalMaterials += i.Total;
                }

                return TotalMaterials;
            }
        }

        [Garrora.Attributes.ObjectTree("Total Materials Cost (Native)", "",
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Materials Cost (Native)", "TotalMaterialsCostNativeCurrency")]
        [GarroraReportOptions(true, true, "Total Materials Cost (Native)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalMaterialsCostNativeCurrency
        {
            get
            {
                // Converts the materials cost total to the default currency.
                return Utils.ConvertBetweenExchangeRates(this.TotalMaterialsCost, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [GarroraReportOptions(true, false, "Total Materials Cost")]
        public string TotalMaterialsCostFormatted { get { return this.TotalMaterialsCost.ToString(this.Currency.DisplayFormat); } }

        public decimal TotalMaterialsCost
        {
            get
            {
                Decimal TotalMaterials = 0;
                // Uses the same filter as TotalMaterials but adds CostTotal, giving materials at
                // cost.
                List<TQuoteItem> items = this.Materials_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                foreach (TQuoteItem i in items)
                {
                    TotalMaterials += i.CostTotal;
                }

                return TotalMaterials;
            }
        }

        /// <summary>
        /// Takes what is displayed in the quote item grid to calculate the total cost - because sometime this is changed via
        /// custom logic within classes such as TItemProcessAndCalculate. THere are therefore differences between the cost values
        /// that are stored within the item objects themselves
        /// </summary>
        public decimal TotalCostCalculated
        {
            get
            {
                List<TQuoteItem> items = new List<TQuoteItem>();
                // Lines come from Items_IncludingDeleted with InMemoryDeleted lines dropped, the
                // same way TotalNettCalculated selects them. Cost and nett therefore cover the
                // same lines when Profit subtracts one from the other. Carriage and callout carry
                // no cost in this sum.
                items.AddRange(this.Items_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false));

                Decimal TotalCosts = 0;
                foreach (TQuoteItem i in items)
                {
                    TotalCosts += i.CostTotal;
                }

                return TotalCosts;

            }
        }

        [Garrora.Attributes.ObjectTree("Profit (Native)", "",
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Profit (Native)", "ProfitNativeCurrency")]
        public decimal ProfitNativeCurrency
        {
            get
            {
                // Converts the quote-currency profit to the default currency at the quote's rate.
                return Utils.ConvertBetweenExchangeRates(this.Profit, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        public decimal Profit
        {
            get
            {
                // Nett includes carriage and callout while cost covers only item lines, so those
                // two charges count in full as profit. Example: item totals of 100 and 50,
                // carriage 10 and callout 5 give nett 165; item costs of 90 leave a profit of 75.
                // Each read recomputes both sums and overwrites _TotalCalculated.
                return TotalNettCalculated - TotalCostCalculated;
            }
        }

        [Garrora.Attributes.ObjectTree("Total Nett (Native)", "",
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
         Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Nett (Native)", "TotalNettNativeCurrency")]
        public decimal TotalNettNativeCurrency
        {
            get
            {
                // Reading this recomputes the nett from the lines and so also refreshes
                // _TotalCalculated.
                return Utils.ConvertBetweenExchangeRates(this.TotalNettCalculated, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        public decimal TotalNettCalculated
        {
            get
            {
                List<TQuoteItem> items = new List<TQuoteItem>();
                // Items_IncludingDeleted is filtered on InMemoryDeleted, as in
                // TotalCostCalculated, so lines marked deleted in memory add nothing.
                items.AddRange(this.Items_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false));

                Decimal TotalNett = 0;
                foreach (TQuoteItem i in items)
                {
                    TotalNett += i.Total;
                }


                // Carriage and Callout are added after the item loop, so a quote with no lines
                // still has a nett of Carriage plus Callout. The sum is written to
                // _TotalCalculated on every read. Reading Profit, TotalGrossCalculated or
                // TotalNettNativeCurrency therefore also overwrites that field.
                _TotalCalculated = TotalNett + this.Carriage + this.Callout;

                return _TotalCalculated;

            }
        }

        public bool RoundItemTax
        {
            get
            {
                // Decides whether TotalTaxCalculated adds each line's rounded or unrounded tax
                // before its final rounding to 2 places.
                return _RoundItemTax;
            }
            set
            {
                if (propertyChangeChecks(this, _RoundItemTax, value, "RoundItemTax"))
                {
                    _RoundItemTax = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [Garrora.Attributes.ObjectTree("Total Gross (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(Decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Gross (Native)", "TotalGrossNativeCurrency")]
        public decimal TotalGrossNativeCurrency
        {
            get
            {
                // Converts the gross, which is nett plus tax, to the default currency.
                return Utils.ConvertBetweenExchangeRates(this.TotalGrossCalculated, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        public decimal TotalGrossCalculated
        {
            get
            {
                // Both parts are recomputed on each read. The nett part already includes carriage
                // and callout, and their tax is inside TotalTaxCalculated.
                return TotalNettCalculated + TotalTaxCalculated;
            }
        }

        public decimal TotalTaxCalculated
        {
            get
            {
                // Lines come from Items, whereas the nett and cost totals filter
                // Items_IncludingDeleted on InMemoryDeleted.
                List<TQuoteItem> items = this.Items;

                Decimal TotalTax = 0;

                // Carriage and callout tax are added first, taking the rounded or unrounded
                // amounts under the same RoundItemTax setting that is applied to each line below.
                if (RoundItemTax)
                {
                    TotalTax += this.CarriageTaxAmount + this.CalloutTaxAmount;
                }
                else
                {
                    TotalTax += this.CarriageTaxAmountNotRounded + this.CalloutTaxAmountNotRounded;
                }

                foreach (TQuoteItem i in items)
                {
                    if (RoundItemTax)
                    {
                        TotalTax += i.TaxAmount;
                    }
                    else
                    {
                        TotalTax += i.TaxAmountNotRounded;
                    }
                }

                // Only the sum is rounded, to 2 places. Suppose three lines carry unrounded tax of
                // 0.333 each: with RoundItemTax false they add to 0.999, which becomes 1.00. If
                // their rounded amounts were 0.33 each, RoundItemTax true would give 0.99.
                return Rounding.Round(TotalTax, 2);
            }
        }

        [Garrora.Attributes.ObjectTree("Quote No (full)", "", 
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
         Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Quote No (full)")]
        public string FullQuoteNumber
        {
            get
            {
                // Joins _Prefix and _QuoteNumber with no separator, so prefix "Q" and number 1042
                // give "Q1042". A null prefix leaves just the number.
                return this._Prefix + this._QuoteNumber.ToString();
            }
        }

        // Read-only here; it changes through the Currency setter.
        public int CurrencyID { get { return this._CurrencyID; } }

        [GarroraReportOptions(true, false, "Currency")]
        public string CurrencyForReports
        {
            get
            {
                // Gives an empty string when Currency is null, otherwise the currency's ISOCODEA.
                if (Currency == null)
                {
                    return "";
                }
                else
                {
                    return Currency.ISOCODEA;
                }
            }
        }

        public TCurrency Currency
        {
            get
            {
                // The currency is resolved from _CurrencyID through TCurrency.GetCurrencyOrDefault
                // on every read; nothing is cached here.
                return TCurrency.GetCurrencyOrDefault(this._CurrencyID);
            }
            set
            {
                if (propertyChangeChecks(this, _CurrencyID, -2, "Currency"))
                {
                    // The ID, rate and rate date are copied together from the new currency
                    // straight into the fields. This skips the ExchangeRate setter, so the rate
                    // date becomes the currency's RateDate rather than today. value must not be
                    // null, since its ID is read.
                    this._CurrencyID = value.ID;
                    this._ExchangeRate = value.ExchangeRate;
                    this._ExchangeRateDate = value.RateDate;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string CustomerAccountCode
        {
            get
            {
                // Gives an empty string when there is no company. Reading Company may construct
                // the TCompany on first use.
                String CustomerAccountCode = "";
                if (Company != null)
                {
                    CustomerAccountCode = Company.CustomerAccountCode;
                }

                return CustomerAccountCode;
            }
        }

        public string CompanyName
        {
            get
            {
                // Gives an empty string when there is no company, otherwise the company's
                // DisplayName.
                if (Company == null)
                {
                    return "";
                }

                return Company.DisplayName;
            }
        }

        #endregion

        #region Virtual Properties (relationships)

        [GarroraReportOptions(true, true, "Company (owner)")]
        [ActionRecipient("Company (Main Contact)")]
        [Garrora.Attributes.ObjectTree("Company", "",
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany Company
        {
            get
            {
                if (!this.Company_CACHED)
                {
                    // The field is cleared first, so a skipped or failed load leaves no earlier
                    // company behind. A CompanyID of 0 or less gives null without a lookup. A
                    // RecordNotFoundException also yields null, and in both cases Company_CACHED
                    // is still set, so no retry happens until the flag is cleared.
                    _Company = null;
                    try
                    {
                        if (CompanyID > 0)
                        {
                            _Company = new TCompany(CompanyID, eReadOptions.Any_USE_WITH_CARE);
                        }
                    }

                    catch (RecordNotFoundException)
                    {
                        // don't mind
                    }
                    // Any exception other than RecordNotFoundException leaves the catch before
                    // this line runs, so the flag stays false and the next read tries again.
                    this.Company_CACHED = true;
                }
                return _Company;
            }
            set
            {
                // This setter skips propertyChangeChecks and afterPropertyChanged, writing the
                // object, the cache flag and _CompanyID directly. value must not be null, because
                // its ID is read.
                _Company = value;
                this.Company_CACHED = true;
                _CompanyID = value.ID;
            }
        }
        #endregion

        #endregion
        public void ClearSalesOrdersCachedFlag()
        {
            // Only the flag is cleared. The next read of SalesOrders asks TLinker again and builds
            // a new list.
            this.SalesOrders_CACHED = false;
        }

        public List<TIncidentItem> SalesEnquiries
        {
            get
            {
                if (!this.SaleEnquiries_CACHED)
                {
                    // Fetches links with reason CreateQuoteFromIncident, including archived
                    // records, and keeps the raw TBase list in _LinkedSalesEnquires.
                    _LinkedSalesEnquires = TLinker.GetListOfLinkedObjects(typeof(TIncidentItem), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.CreateQuoteFromIncident, eReadOptions.Archived);
                    if (this._SalesEnquiries == null)
                    {
                        this._SalesEnquiries = new List<TIncidentItem>();
                    }
                    // The typed list is cleared and refilled in place rather than replaced, so a
                    // reference a caller already holds sees the new contents.
                    _SalesEnquiries.Clear();
                    foreach (TBase linkedObject in _LinkedSalesEnquires)
                    {
                        // Each linked object is cast directly to TIncidentItem, so an object of
                        // any other type would throw InvalidCastException.
                        _SalesEnquiries.Add((TIncidentItem)linkedObject);
                    }
                    this.SaleEnquiries_CACHED = true;
                }
                return _SalesEnquiries;
            }
        }

        public List<TSalesOrder> SalesOrders
        {
            get
            {
                if (this.SalesOrders_CACHED == false)
                {
                    // Fetches sales orders linked in any direction, with no link reason given. A
                    // new list replaces the previous one, and each result is cast directly to
                    // TSalesOrder.
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TSalesOrder), TLinker.eLinkDirection.ANY, this);
                    this._SalesOrders = new List<TSalesOrder>();
                    foreach (TBase linkedObject in linkedObjects)
                    {
                        _SalesOrders.Add((TSalesOrder)linkedObject);
                    }
                    this.SalesOrders_CACHED = true;
                }
                return this._SalesOrders;
            }
        }

        [GarroraReportOptions(true, false, "Inv No")]
        public string InvoiceNumber
        {
            get
            {
                String result = "";
                // No invoices gives "", one gives its FullInvoiceNumber, and three give "(x3)".
                // The count is read through Invoices, which loads the list on first use.
                if (this.Invoices.Count == 1)
                {
                    result = this.Invoices[0].FullInvoiceNumber;
                }
                else if (this.Invoices.Count > 1)
                {
                    result = "(x" + this.Invoices.Count.ToString() + ")";
                }
                return result;
            }
        }

        [Garrora.Attributes.ObjectTree("Unpaid Invoice/s", "", 
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(bool), GarroraReportOptions.eDisplayFormat.None, "Unpaid Invoice/s", "UnpaidInvoices", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [GarroraReportOptions(true, false, "Unpaid Invoice/s")]
        public bool UnpaidInvoices
        {
            get
            {
                // The loop stops at the first invoice whose Paid is false. No invoices, or all of
                // them paid, gives false.
                if (Invoices != null)
                {
                    foreach (TInvoice invoice in this.Invoices)
                    {
                        if (invoice.Paid == false)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        [Garrora.Attributes.ObjectTree("Invoiced", "", 
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
        Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNCalculatedProperty(typeof(bool), GarroraReportOptions.eDisplayFormat.None, "Invoiced", "Invoiced")]
        [GarroraReportOptions(true, false)]
        public bool Invoiced
        {
            get
            {
                // True once at least one linked invoice exists. The value comes from the cached
                // Invoices list, so it reflects the last load until ClearInvoicesCachedFlag is
                // called.
                return Invoices.Count > 0;
            }
        }

        public void ClearInvoicesCachedFlag()
        {
            // Only the flag is cleared; the next read of Invoices queries TLinker again.
            this.Invoices_CACHED = false;
        }

        public List<TInvoice> Invoices
        {
            get
            {
                if (this.Invoices_CACHED == false)
                {
                    // Fetches invoices linked in any direction into a new list, casting each
                    // result to TInvoice.
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TInvoice), TLinker.eLinkDirection.ANY, this);
                    this._Invoices = new List<TInvoice>();
                    foreach (TBase linkedObject in linkedObjects)
                    {
                        _Invoices.Add((TInvoice)linkedObject);
                    }
                    this.Invoices_CACHED = true;
                }
                return this._Invoices;
            }
        }

        public TLinker.eLinkReason LinkToPOReason
        {
            get
            {
                // Always CreatePOFromQuote, the link reason this quote gives for purchase orders.
                return TLinker.eLinkReason.CreatePOFromQuote;
            }
        }

        public void ClearPurchaseOrdersCachedFlag()
        {
            // Only the flag is cleared; the next read of PurchaseOrders reloads.
            this.PurchaseOrders_CACHED = false;
        }

        public List<TPurchaseOrder> PurchaseOrders
        {
            get
            {
                if (this.PurchaseOrders_CACHED == false)
                {
                    // Fetches purchase orders linked in any direction into a new list, casting
                    // each to TPurchaseOrder.
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrder), TLinker.eLinkDirection.ANY, this);
                    this._purchaseOrders = new List<TPurchaseOrder>();
                    foreach (TBase linkedObject in linkedObjects)
                    {
                        _purchaseOrders.Add((TPurchaseOrder)linkedObject);
                    }
                    this.PurchaseOrders_CACHED = true;
                }
                return this._purchaseOrders;
            }
        }

        public void ClearJobsheetsFlag()
        {
            // Clears the Jobs cache flag, so the next read of Jobs or JobNumbers reloads from
            // TLinker.
            this.Jobs_CACHED = false;
        }

        public List<TJob> Jobs
        {
            get
            {
                if (this.Jobs_CACHED == false)
                {
                    // Fetches jobs linked in any direction into a new list, casting each to TJob.
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);
                    this._Jobs = new List<TJob>();
                    foreach (TBase linkedObject in linkedObjects)
                    {
                        _Jobs.Add((TJob)linkedObject);
                    }
                    this.Jobs_CACHED = true;
                }
                return this._Jobs;
            }
        }

        [CalculatedProperty]
        [GarroraReportOptions(true, false, "Job number(s)")]
        public string JobNumbers
        {
            get
            {
                // Joins job numbers with commas and no spaces, leaving no trailing comma after the
                // last one. Jobs 12, 15 and 20 give "12,15,20", and no jobs give "". Jobs loads on
                // the first Count read and is served from the cache for the rest of the loop.
                string listOfColumnValues = "";
                for (int i = 0; i < this.Jobs.Count; i++)
                {
                    if (i < this.Jobs.Count - 1)
                    {
                        listOfColumnValues = listOfColumnValues + this.Jobs[i].JobNumber.ToString() + ",";
                    }
                    else
                    {
                        listOfColumnValues += this.Jobs[i].JobNumber.ToString();
                    }
                }
                return listOfColumnValues;
            }
        }
    }
}
