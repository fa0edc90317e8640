/*
 * Computes comparisons between a job and its linked quotes, plus quote totals in the job's native
 * currency, each as a read-only property that is worked out once and then cached. Every getter
 * walks EffectiveQuoteLinkers and skips linkers whose relevant figure is null. It adds one figure
 * per quote ID, and money figures are converted into DefaultCurrency when both the quote and job
 * currencies are known. Each quote's share is passed to RegisterCustomTotalValue under a key equal
 * to the property name, and the difference properties also register the negated job-side figure.
 * Within one computation the registered parts therefore add up to the property's result. A
 * *_CACHED flag per property guards a backing field, and once the flag is set, later reads skip
 * the linker walk and the registrations entirely.
 */
using System;
using Garrora.ReportClasses;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    public partial class XJob : XBase, IXClassifications, Garrora.Interfaces.IHasCloudStatus, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument
    {
        #region Hours Difference Between Job and Quote

        // Difference in total quote hours and job hours
        [GarroraReportOptions(true, false, "Quoted Hours - Job Hours Used", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "JobHoursUsedTotal")]
        public decimal Diff_QuoteHours_JobHoursUsed
        {
            // Returns the quoted hours of the linked quotes minus JobHoursUsedTotal. The value is
            // computed on the first read and served from _Diff_QuoteHours_JobHoursUsed until
            // Diff_QuoteHours_JobHoursUsed_CACHED is set back to false.
            get
            {
                // Registrations happen only inside this block, so each cached computation
                // registers its parts once, not on every read.
                if (Diff_QuoteHours_JobHoursUsed_CACHED == false)
                {
                    // Create internal total
                    decimal totalHours = 0;

                    // Key for adding custom totals
                    string key = "Diff_QuoteHours_JobHoursUsed";

                    // Add all quotes in this job
                    if (EffectiveQuoteLinkers != null)
                    {
                        // A linker counts only when QuoteTotal is non-null and QuoteTotalHours is
                        // also non-null, so a quote with hours but no total adds nothing. The
                        // registration check and the registration use the same key, XQuote type
                        // and quote ID. A quote already registered under this key is therefore
                        // left out of the sum, and a quote seen through two linkers can be counted
                        // once when the check sees the earlier registration.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // If quote total has value
                            if (ql.QuoteTotal != null)
                            {
                                // Get quote id
                                int quoteID = ql.QuoteID;

                                // If not already registered
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Add value
                                    if (ql.QuoteTotalHours != null)
                                    {
                                        // The same value is added to the running total and
                                        // registered, so the registered quote entries for this key
                                        // sum to totalHours. When QuoteTotalHours is null nothing
                                        // is registered, so a later linker for the same quote can
                                        // still be counted.
                                        totalHours += ql.QuoteTotalHours.Value;

                                        // Register total
                                        RegisterCustomTotalValue(
                                            key,
                                            quoteID,
                                            ql.QuoteTotalHours.Value,
                                            typeof(XJob),
                                            typeof(XQuote),
                                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XQuote), "QuoteTotalHours")),
                                            null
                                            );
                                    }
                                }
                            }
                        }
                    }

                    // Subtract hours
                    if (JobHoursUsedTotal != 0)
                    {
                        // Register custom total
                        RegisterCustomTotalValue(
                            key,
                            null,
                            -JobHoursUsedTotal,
                            typeof(XJob),
                            typeof(XJob),
                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XJob), "JobHoursUsedTotal")),
                            null
                            );

                    }

                    // Example: quotes of 10 and 5.5 hours with 12 hours used give 15.5 - 12 = 3.5,
                    // and the registered parts are +10, +5.5 and -12. The job entry is skipped
                    // when the job figure is zero, which leaves the sum unchanged. With a null or
                    // empty linker list the result is just -JobHoursUsedTotal.
                    _Diff_QuoteHours_JobHoursUsed = totalHours - JobHoursUsedTotal;
                    // The flag is set only after the backing field holds the new value, so a later
                    // read that finds the flag true returns this result.
                    Diff_QuoteHours_JobHoursUsed_CACHED = true;
                }

                // Reads after the first reach this line directly and return the stored value, even
                // if the linkers or job hours have changed since.
                return _Diff_QuoteHours_JobHoursUsed;
            }
        }

        // Difference in total quote hours and job hours
        [GarroraReportOptions(true, false, "Quoted Hours - Job Hours Booked", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "JobHoursBookedTotal")]
        public decimal Diff_QuoteHours_JobHoursBooked
        {
            // Same computation as the used-hours difference, but with JobHoursBookedTotal on the
            // job side, under its own key and its own cache flag and field.
            get
            {
                // Registration for this key happens only when the cache is empty, so repeated
                // reads add no duplicate entries.
                if (Diff_QuoteHours_JobHoursBooked_CACHED == false)
                {
                    // Create internal total
                    decimal totalHours = 0;

                    // Key for adding custom totals
                    string key = "Diff_QuoteHours_JobHoursBooked";

                    // Add all quotes in this job
                    if (EffectiveQuoteLinkers != null)
                    {
                        // As in the used-hours version, a linker needs a non-null QuoteTotal to be
                        // considered and a non-null QuoteTotalHours to contribute. Quotes already
                        // registered under this key are skipped.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // If quote total has value
                            if (ql.QuoteTotal != null)
                            {
                                // Get quote id
                                int quoteID = ql.QuoteID;

                                // If not already registered
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Add value
                                    if (ql.QuoteTotalHours != null)
                                    {
                                        // The added value and the registered value are the same
                                        // number, keeping the registered quote entries equal to
                                        // totalHours.
                                        totalHours += ql.QuoteTotalHours.Value;

                                        // Register total
                                        RegisterCustomTotalValue(
                                            key,
                                            quoteID,
                                            ql.QuoteTotalHours.Value,
                                            typeof(XJob),
                                            typeof(XQuote),
                                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XQuote), "QuoteTotalHours")),
                                            null
                                            );
                                    }
                                }
                            }
                        }
                    }

                    // Subtract hours
                    if (JobHoursBookedTotal != 0)
                    {
                        // Register custom total
                        RegisterCustomTotalValue(
                            key,
                            null,
                            -JobHoursBookedTotal,
                            typeof(XJob),
                            typeof(XJob),
                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XJob), "JobHoursBookedTotal")),
                            null
                            );

                    }

                    // Example: quotes of 8 and 4 hours with 15 hours booked give 12 - 15 = -3. A
                    // negative result means more hours were booked than quoted. The job entry of
                    // -15 is registered because the booked total is non-zero.
                    _Diff_QuoteHours_JobHoursBooked = totalHours - JobHoursBookedTotal;
                    // Set after the field is written, so the stored difference and the flag agree.
                    Diff_QuoteHours_JobHoursBooked_CACHED = true;
                }

                // Returns the cached difference without re-reading JobHoursBookedTotal.
                return _Diff_QuoteHours_JobHoursBooked;
            }
        }

        // Difference in total quote labour and job labour in native currency
        [GarroraReportOptions(true, false, "Quoted Labour - Job Labour", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "TotalTimeNativeCurrency")]
        [XPropertyDependency("this", "DefaultCurrency")]
        public decimal Diff_QuoteLabourCharge_JobLabourCharge_NativeCurrency
        {
            // Quote labour converted to native currency, minus TotalTimeNativeCurrency. Unlike the
            // hours differences, a linker is considered when QuoteTotalLabour itself is non-null,
            // and QuoteTotal is not checked.
            get
            {
                // The whole conversion, summing and registration run only on an uncached read.
                if (Diff_QuoteLabourCharge_JobLabourCharge_NativeCurrency_CACHED == false)
                {
                    // Create internal total
                    decimal totalLabour = 0;

                    // Key for adding custom totals
                    string key = "Diff_QuoteLabourCharge_JobLabourCharge_NativeCurrency";

                    // Add all quotes in this job
                    if (EffectiveQuoteLinkers != null)
                    {
                        // Each linker with labour and a quote ID not yet registered under this key
                        // gives exactly one converted value. That value is both summed and
                        // registered.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // If quote labour has value
                            if (ql.QuoteTotalLabour != null)
                            {
                                // Get quote id
                                int quoteID = ql.QuoteID;

                                // If not already registered
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // value is assigned on both branches of the currency test, so
                                    // it is always set before it is summed and registered. The
                                    // inner braces only scope quoteExchangeRate.
                                    decimal value;
                                    {
                                        // Get currency and exchange rate
                                        decimal quoteExchangeRate = 1;
                                        // A missing quote exchange rate falls back to 1. It is
                                        // only used when both currencies are present.
                                        if (ql.QuoteExchangeRate != null)
                                        {
                                            // The quote's own rate, carried on the linker, is what
                                            // the conversion uses for the quote side.
                                            quoteExchangeRate = ql.QuoteExchangeRate.Value;
                                        }

                                        // Convert currency
                                        if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                        {
                                            // Conversion needs both the quote currency and the
                                            // job's DefaultCurrency. The quote side uses the
                                            // linker's rate and the job side uses
                                            // DefaultCurrency.ExchangeRate.
                                            value = Utils.ConvertBetweenExchangeRates(ql.QuoteTotalLabour.Value, ql.QuoteCurrency.ID, quoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            // When either currency is unknown the quote figure is
                                            // taken unchanged, so it is summed in whatever
                                            // currency the quote used.
                                            value = ql.QuoteTotalLabour.Value;
                                        }

                                        // Add value
                                        totalLabour += value;

                                        // Register total
                                        RegisterCustomTotalValue(
                                            key,
                                            quoteID,
                                            value,
                                            typeof(XJob),
                                            typeof(XQuote),
                                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XQuote), "QuoteTotalLabour")),
                                            null
                                            );
                                    }
                                }
                            }
                        }
                    }

                    // Subtract labour charge
                    if (TotalTimeNativeCurrency != 0)
                    {
                        // Register custom total
                        RegisterCustomTotalValue(
                            key,
                            null,
                            -TotalTimeNativeCurrency,
                            typeof(XJob),
                            typeof(XJob),
                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XJob), "TotalTimeNativeCurrency")),
                            null
                            );

                    }

                    // Example with no currency information: labour of 200 and 300 on two quotes
                    // and a job labour charge of 450 give 500 - 450 = 50. The registered parts are
                    // +200, +300 and -450.
                    _Diff_QuoteLabourCharge_JobLabourCharge_NativeCurrency = totalLabour - TotalTimeNativeCurrency;
                    // Once set, the difference is not recomputed when DefaultCurrency or the job's
                    // time charge changes, until the flag is cleared.
                    Diff_QuoteLabourCharge_JobLabourCharge_NativeCurrency_CACHED = true;
                }

                // Returns the stored native-currency labour difference.
                return _Diff_QuoteLabourCharge_JobLabourCharge_NativeCurrency;
            }
        }

        // Difference in total quote materials and job materials in native currency
        [GarroraReportOptions(true, false, "Quoted Materials - Job Materials", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "TotalMaterialNativeCurrency")]
        [XPropertyDependency("this", "DefaultCurrency")]
        public decimal Diff_QuoteMaterialCharge_JobMaterialCharge_NativeCurrency
        {
            // Quote materials converted to native currency, minus TotalMaterialNativeCurrency. The
            // flow is the same as for labour, with QuoteTotalMaterials as the quote figure.
            get
            {
                // Only an uncached read walks the linkers and registers parts under this key.
                if (Diff_QuoteMaterialCharge_JobMaterialCharge_NativeCurrency_CACHED == false)
                {
                    // Create internal total
                    decimal totalMaterial = 0;

                    // Key for adding custom totals
                    string key = "Diff_QuoteMaterialCharge_JobMaterialCharge_NativeCurrency";

                    // Add all quotes in this job
                    if (EffectiveQuoteLinkers != null)
                    {
                        // A linker contributes when QuoteTotalMaterials is non-null and its quote
                        // ID is not yet registered under this key. QuoteTotal is not consulted.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // If quote materials has value
                            if (ql.QuoteTotalMaterials != null)
                            {
                                // Get quote id
                                int quoteID = ql.QuoteID;

                                // If not already registered
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Set on both branches below, so it always holds either the
                                    // converted or the raw materials figure.
                                    decimal value;
                                    {
                                        // Get currency and exchange rate
                                        decimal quoteExchangeRate = 1;
                                        // Rate defaults to 1 when the linker carries none.
                                        if (ql.QuoteExchangeRate != null)
                                        {
                                            // The linker's rate is the quote-side input to the
                                            // conversion.
                                            quoteExchangeRate = ql.QuoteExchangeRate.Value;
                                        }

                                        // Convert currency
                                        if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                        {
                                            // Converts the quote materials figure from the quote's
                                            // currency and rate into DefaultCurrency and its rate.
                                            value = Utils.ConvertBetweenExchangeRates(ql.QuoteTotalMaterials.Value, ql.QuoteCurrency.ID, quoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            // Without both currencies the raw figure is used, with
                                            // no conversion.
                                            value = ql.QuoteTotalMaterials.Value;
                                        }

                                        // Add value
                                        totalMaterial += value;

                                        // Register total
                                        RegisterCustomTotalValue(
                                            key,
                                            quoteID,
                                            value,
                                            typeof(XJob),
                                            typeof(XQuote),
                                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XQuote), "QuoteTotalMaterials")),
                                            null
                                            );
                                    }
                                }
                            }
                        }
                    }

                    // Subtract job materials charge
                    if (TotalMaterialNativeCurrency != 0)
                    {
                        // Register custom total
                        RegisterCustomTotalValue(
                            key,
                            null,
                            -TotalMaterialNativeCurrency,
                            typeof(XJob),
                            typeof(XJob),
                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XJob), "TotalMaterialNativeCurrency")),
                            null
                            );

                    }

                    // Example: converted quote materials of 120 and 80 against a job materials
                    // charge of 250 give 200 - 250 = -50. The registered parts are +120, +80 and
                    // -250.
                    _Diff_QuoteMaterialCharge_JobMaterialCharge_NativeCurrency = totalMaterial - TotalMaterialNativeCurrency;
                    // Flag follows the field write, so a cached read returns this value.
                    Diff_QuoteMaterialCharge_JobMaterialCharge_NativeCurrency_CACHED = true;
                }

                // Returns the stored materials difference.
                return _Diff_QuoteMaterialCharge_JobMaterialCharge_NativeCurrency;
            }
        }

        // Difference in total quote misc and job misc in native currency
        [GarroraReportOptions(true, false, "Quoted Misc - Job Misc", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "TotalMiscNativeCurrency")]
        [XPropertyDependency("this", "DefaultCurrency")]
        public decimal Diff_QuoteMiscCharge_JobMiscCharge_NativeCurrency
        {
            // Quote miscellaneous amounts converted to native currency, minus
            // TotalMiscNativeCurrency. The flow is the same as for labour and materials, with
            // QuoteTotalMisc as the quote figure.
            get
            {
                // Computation and registration happen only while the cache flag is false.
                if (Diff_QuoteMiscCharge_JobMiscCharge_NativeCurrency_CACHED == false)
                {
                    // Create internal total
                    decimal totalMisc = 0;

                    // Key for adding custom totals
                    string key = "Diff_QuoteMiscCharge_JobMiscCharge_NativeCurrency";

                    // Add all quotes in this job
                    if (EffectiveQuoteLinkers != null)
                    {
                        // A linker contributes when QuoteTotalMisc is non-null and its quote ID is
                        // not yet registered under this key.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // If quote misc has value
                            if (ql.QuoteTotalMisc != null)
                            {
                                // Get quote id
                                int quoteID = ql.QuoteID;

                                // If not already registered
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Assigned on both currency branches before use.
                                    decimal value;
                                    {
                                        // Get currency and exchange rate
                                        decimal quoteExchangeRate = 1;
                                        // Missing rate falls back to 1.
                                        if (ql.QuoteExchangeRate != null)
                                        {
                                            // Uses the quote's own rate from the linker.
                                            quoteExchangeRate = ql.QuoteExchangeRate.Value;
                                        }

                                        // Convert currency
                                        if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                        {
                                            // Converts from the quote's currency and rate into
                                            // DefaultCurrency and its rate when both currencies
                                            // are known.
                                            value = Utils.ConvertBetweenExchangeRates(ql.QuoteTotalMisc.Value, ql.QuoteCurrency.ID, quoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            // Raw quote figure when either currency is missing.
                                            value = ql.QuoteTotalMisc.Value;
                                        }

                                        // Add value
                                        totalMisc += value;

                                        // Register total
                                        RegisterCustomTotalValue(
                                            key,
                                            quoteID,
                                            value,
                                            typeof(XJob),
                                            typeof(XQuote),
                                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XQuote), "QuoteTotalMisc")),
                                            null
                                            );
                                    }
                                }
                            }
                        }
                    }

                    // Subtract job misc charge
                    if (TotalMiscNativeCurrency != 0)
                    {
                        // Register custom total
                        RegisterCustomTotalValue(
                            key,
                            null,
                            -TotalMiscNativeCurrency,
                            typeof(XJob),
                            typeof(XJob),
                            PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XJob), "TotalMiscNativeCurrency")),
                            null
                            );

                    }

                    // Example: quote misc of 60 against a job misc charge of 0 gives 60. Only the
                    // quote entry +60 is registered, because a zero job charge is not registered.
                    _Diff_QuoteMiscCharge_JobMiscCharge_NativeCurrency = totalMisc - TotalMiscNativeCurrency;
                    // Marks the misc difference as cached once the field holds it.
                    Diff_QuoteMiscCharge_JobMiscCharge_NativeCurrency_CACHED = true;
                }

                // Returns the stored misc difference.
                return _Diff_QuoteMiscCharge_JobMiscCharge_NativeCurrency;
            }
        }

        #endregion

        #region Quote Values

        // Returns the total quote labour in native currency
        [GarroraReportOptions(true, false, "Quote Total Labour", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "DefaultCurrency")]
        public Nullable<decimal> QuoteTotalLabourNativeCurrency
        {
            // Sum of quote labour in native currency over the linked quotes. It returns null when
            // no linker contributes. The per-quote conversion matches the labour difference, but
            // registrations use this property's own key, not the difference property's key.
            get
            {
                // Uncached reads compute the sum; cached reads skip straight to the return.
                if (QuoteTotalLabourNativeCurrency_CACHED == false)
                {
                    // Starting at null lets the result tell "no contributing quote" (null) apart
                    // from quotes whose labour sums to zero (0).
                    Nullable<decimal> totalLabour = null;

                    // A null linker list leaves the total null, and that null is cached.
                    if (EffectiveQuoteLinkers != null)
                    {
                        // Each linker is considered once per computation.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // Linkers without labour are skipped and do not turn the total from
                            // null into 0.
                            if (ql.QuoteTotalLabour != null)
                            {
                                // The quote ID is the identity used both to check and to record
                                // registration, so one quote contributes at most once when the
                                // check sees earlier registrations.
                                int quoteID = ql.QuoteID;

                                // Add custom total
                                string key = "QuoteTotalLabourNativeCurrency";
                                // A quote already registered under this key is skipped, so it
                                // neither adds to the total nor registers again.
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Get currency and exchange rate
                                    decimal value;
                                    {
                                        // Get currency and exchange rate
                                        decimal quoteExchangeRate = 1;
                                        // Missing rate falls back to 1.
                                        if (ql.QuoteExchangeRate != null)
                                        {
                                            // The linker's rate feeds the quote side of the
                                            // conversion.
                                            quoteExchangeRate = ql.QuoteExchangeRate.Value;
                                        }

                                        // Convert currency
                                        if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                        {
                                            // Converts into DefaultCurrency when both the quote
                                            // currency and DefaultCurrency are present.
                                            value = Utils.ConvertBetweenExchangeRates(ql.QuoteTotalLabour.Value, ql.QuoteCurrency.ID, quoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            // Otherwise the unconverted quote labour is used.
                                            value = ql.QuoteTotalLabour.Value;
                                        }
                                    }
                                    // The first contribution replaces null with its value, and
                                    // later ones add to it. Example: 100 then 50 gives null, then
                                    // 100, then 150.
                                    totalLabour = (totalLabour ?? 0) + value;

                                    // Register total
                                    RegisterCustomTotalValue(
                                        key,
                                        quoteID,
                                        value,
                                        typeof(XJob),
                                        typeof(XQuote),
                                        PropertyInfoManager.GetFriendlyName(XPropertyInfoManager.GetPropertyInfo(typeof(XQuote), "QuoteTotalLabour")),
                                        null
                                        );
                                }
                            }
                        }
                    }

                    // The result is cached even when it is null, so a job with no contributing
                    // quote is not re-scanned on each read.
                    _QuoteTotalLabourNativeCurrency = totalLabour;
                    // Flag is set after the field so both stay in step.
                    QuoteTotalLabourNativeCurrency_CACHED = true;
                }

                // Returns the cached sum, which may be null.
                return _QuoteTotalLabourNativeCurrency;
            }
        }

        // Returns the total quote labour cost in native currency
        [GarroraReportOptions(true, false, "Quote Total Labour Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "DefaultCurrency")]
        public Nullable<decimal> QuoteTotalLabourCostNativeCurrency
        {
            // Sum of quote labour cost in native currency, or null when no linker contributes. It
            // is built like the labour total but from QuoteTotalLabourCost, and it registers its
            // parts with an empty friendly name.
            get
            {
                // Only uncached reads scan the linkers.
                if (QuoteTotalLabourCostNativeCurrency_CACHED == false)
                {
                    // Null until a linker contributes, so the result separates no data from a zero
                    // sum.
                    Nullable<decimal> totalLabourCost = null;

                    // A null linker list yields and caches null.
                    if (EffectiveQuoteLinkers != null)
                    {
                        // Each linker is considered once per computation.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // Only linkers with a labour cost take part.
                            if (ql.QuoteTotalLabourCost != null)
                            {
                                // Quote ID used for the registration check and the registration
                                // record.
                                int quoteID = ql.QuoteID;

                                // Add custom total
                                string key = "QuoteTotalLabourCostNativeCurrency";
                                // Skips quotes already registered under this key.
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Get currency and exchange rate
                                    decimal value;
                                    {
                                        // Get currency and exchange rate
                                        decimal quoteExchangeRate = 1;
                                        // Missing rate falls back to 1.
                                        if (ql.QuoteExchangeRate != null)
                                        {
                                            // The linker's rate is the quote-side input.
                                            quoteExchangeRate = ql.QuoteExchangeRate.Value;
                                        }

                                        // Convert currency
                                        if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                        {
                                            // Converts labour cost into DefaultCurrency when both
                                            // currencies are present.
                                            value = Utils.ConvertBetweenExchangeRates(ql.QuoteTotalLabourCost.Value, ql.QuoteCurrency.ID, quoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            // Otherwise the raw labour cost is used.
                                            value = ql.QuoteTotalLabourCost.Value;
                                        }
                                    }
                                    // The first value replaces null, and later values add to the
                                    // total.
                                    totalLabourCost = (totalLabourCost ?? 0) + value;

                                    // Register total
                                    RegisterCustomTotalValue(
                                        key,
                                        quoteID,
                                        value,
                                        typeof(XJob),
                                        typeof(XQuote),
                                        "",
                                        null
                                        );
                                }
                            }
                        }
                    }

                    // Null is cached like any other result.
                    _QuoteTotalLabourCostNativeCurrency = totalLabourCost;
                    // Marks the labour cost total as computed.
                    QuoteTotalLabourCostNativeCurrency_CACHED = true;
                }

                // Returns the cached labour cost total, possibly null.
                return _QuoteTotalLabourCostNativeCurrency;
            }
        }

        // Returns the total quote misc in native currency
        [GarroraReportOptions(true, false, "Quote Total Misc", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "DefaultCurrency")]
        public Nullable<decimal> QuoteTotalMiscNativeCurrency
        {
            // Sum of quote miscellaneous amounts in native currency, or null when no linker
            // contributes. Its key differs from the misc difference's key, and it registers parts
            // with an empty friendly name.
            get
            {
                // Only uncached reads compute and register.
                if (QuoteTotalMiscNativeCurrency_CACHED == false)
                {
                    // Null start distinguishes no contributing quote from a zero total.
                    Nullable<decimal> totalMisc = null;

                    // With no linker list the total stays null.
                    if (EffectiveQuoteLinkers != null)
                    {
                        // Walks every linker once.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // Linkers without a misc figure are skipped.
                            if (ql.QuoteTotalMisc != null)
                            {
                                // Quote ID ties the registration check to the registration made
                                // below.
                                int quoteID = ql.QuoteID;

                                // Add custom total
                                string key = "QuoteTotalMiscNativeCurrency";
                                // Already registered quotes are left out of the sum.
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Get currency and exchange rate
                                    decimal value;
                                    {
                                        // Get currency and exchange rate
                                        decimal quoteExchangeRate = 1;
                                        // Rate defaults to 1 when absent.
                                        if (ql.QuoteExchangeRate != null)
                                        {
                                            // Uses the linker's own rate.
                                            quoteExchangeRate = ql.QuoteExchangeRate.Value;
                                        }

                                        // Convert currency
                                        if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                        {
                                            // Converts into DefaultCurrency when both currencies
                                            // are known.
                                            value = Utils.ConvertBetweenExchangeRates(ql.QuoteTotalMisc.Value, ql.QuoteCurrency.ID, quoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            // Raw misc figure otherwise.
                                            value = ql.QuoteTotalMisc.Value;
                                        }
                                    }
                                    // Null becomes the first value, then values accumulate.
                                    // Example: 30 then 20 gives 50.
                                    totalMisc = (totalMisc ?? 0) + value;

                                    // Register total
                                    RegisterCustomTotalValue(
                                        key,
                                        quoteID,
                                        value,
                                        typeof(XJob),
                                        typeof(XQuote),
                                        "",
                                        null
                                        );
                                }
                            }
                        }
                    }

                    // Stores the total, including null.
                    _QuoteTotalMiscNativeCurrency = totalMisc;
                    // Marks the misc total as computed.
                    QuoteTotalMiscNativeCurrency_CACHED = true;
                }

                // Returns the cached misc total.
                return _QuoteTotalMiscNativeCurrency;
            }
        }

        // Returns the total quote misc cost in native currency
        [GarroraReportOptions(true, false, "Quote Total Misc Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "DefaultCurrency")]
        public Nullable<decimal> QuoteTotalMiscCostNativeCurrency
        {
            // Sum of quote miscellaneous cost in native currency, or null when no linker
            // contributes, built from QuoteTotalMiscCost.
            get
            {
                // Linkers are scanned only while uncached.
                if (QuoteTotalMiscCostNativeCurrency_CACHED == false)
                {
                    // Null start keeps "no data" separate from zero.
                    Nullable<decimal> totalMiscCost = null;

                    // A null linker list leaves null as the cached result.
                    if (EffectiveQuoteLinkers != null)
                    {
                        // Each linker is considered once.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // Only linkers with a misc cost take part.
                            if (ql.QuoteTotalMiscCost != null)
                            {
                                // Quote ID used for the registration check and record.
                                int quoteID = ql.QuoteID;

                                // Add custom total
                                string key = "QuoteTotalMiscCostNativeCurrency";
                                // Skips quotes already registered under this key.
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Get currency and exchange rate
                                    decimal value;
                                    {
                                        // Get currency and exchange rate
                                        decimal quoteExchangeRate = 1;
                                        // Rate falls back to 1.
                                        if (ql.QuoteExchangeRate != null)
                                        {
                                            // The linker's rate is the quote-side conversion
                                            // input.
                                            quoteExchangeRate = ql.QuoteExchangeRate.Value;
                                        }

                                        // Convert currency
                                        if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                        {
                                            // Converts misc cost into DefaultCurrency when both
                                            // currencies exist.
                                            value = Utils.ConvertBetweenExchangeRates(ql.QuoteTotalMiscCost.Value, ql.QuoteCurrency.ID, quoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            // Raw misc cost otherwise.
                                            value = ql.QuoteTotalMiscCost.Value;
                                        }
                                    }
                                    // First value replaces null, and later values add to it.
                                    totalMiscCost = (totalMiscCost ?? 0) + value;

                                    // Register total
                                    RegisterCustomTotalValue(
                                        key,
                                        quoteID,
                                        value,
                                        typeof(XJob),
                                        typeof(XQuote),
                                        "",
                                        null
                                        );
                                }
                            }
                        }
                    }

                    // Caches the result, null included.
                    _QuoteTotalMiscCostNativeCurrency = totalMiscCost;
                    // Marks the misc cost total as computed.
                    QuoteTotalMiscCostNativeCurrency_CACHED = true;
                }

                // Returns the cached misc cost total.
                return _QuoteTotalMiscCostNativeCurrency;
            }
        }

        // Returns the total quote cost in native currency
        [GarroraReportOptions(true, false, "Quote Total Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", "DefaultCurrency")]
        public Nullable<decimal> QuoteTotalCostNativeCurrency
        {
            // Sum of each quote's total cost in native currency, or null when no linker
            // contributes, built from QuoteTotalCost. It uses the same conversion and registration
            // steps as the other quote totals.
            get
            {
                // Only uncached reads scan and register.
                if (QuoteTotalCostNativeCurrency_CACHED == false)
                {
                    // Null until the first contributing quote.
                    Nullable<decimal> totalCost = null;

                    // No linker list means a cached null.
                    if (EffectiveQuoteLinkers != null)
                    {
                        // Each linker is considered once.
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // Linkers without a total cost are skipped.
                            if (ql.QuoteTotalCost != null)
                            {
                                // Quote ID links the registration check to the registration.
                                int quoteID = ql.QuoteID;

                                // Add custom total
                                string key = "QuoteTotalCostNativeCurrency";
                                // A quote already registered under this key does not add to the
                                // sum.
                                if (CustomValueRegistered(key, typeof(XQuote), quoteID) == false)
                                {
                                    // Get currency and exchange rate
                                    decimal value;
                                    {
                                        // Get currency and exchange rate
                                        decimal quoteExchangeRate = 1;
                                        // Missing rate falls back to 1.
                                        if (ql.QuoteExchangeRate != null)
                                        {
                                            // Uses the quote's rate from the linker.
                                            quoteExchangeRate = ql.QuoteExchangeRate.Value;
                                        }

                                        // Convert currency
                                        if (ql.QuoteCurrency != null && DefaultCurrency != null)
                                        {
                                            // Converts total cost into DefaultCurrency when both
                                            // currencies are known.
                                            value = Utils.ConvertBetweenExchangeRates(ql.QuoteTotalCost.Value, ql.QuoteCurrency.ID, quoteExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                        }
                                        else
                                        {
                                            // Raw total cost otherwise.
                                            value = ql.QuoteTotalCost.Value;
                                        }
                                    }
                                    // Example: costs of 400 and 250 give null, then 400, then 650.
                                    totalCost = (totalCost ?? 0) + value;

                                    // Register total
                                    RegisterCustomTotalValue(
                                        key,
                                        quoteID,
                                        value,
                                        typeof(XJob),
                                        typeof(XQuote),
                                        "",
                                        null
                                        );
                                }

                            }
                        }
                    }

                    // Null results are cached too.
                    _QuoteTotalCostNativeCurrency = totalCost;
                    // Marks the total cost as computed.
                    QuoteTotalCostNativeCurrency_CACHED = true;
                }

                // Returns the cached total cost, possibly null.
                return _QuoteTotalCostNativeCurrency;
            }
        }

        #endregion
    }


}
