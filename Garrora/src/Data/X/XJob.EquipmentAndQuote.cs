/*
 * Adds read-only computed properties to the job that roll up its child collections for lists and
 * reports: item totals filtered by item type, combined text summaries of linked equipment and
 * engineers, and quote figures drawn from EffectiveQuoteLinkers. Every property except
 * HasEngineerPlannings uses the same lazy pattern. On first read it checks its _CACHED flag,
 * computes into a backing field, sets the flag, and from then on returns the stored value until
 * the flag is cleared. The formatted money strings read their numeric counterparts, so computing
 * one also fills the other's cache. The quote money totals convert each quote into DefaultCurrency
 * and record each quote's figure through RegisterCustomTotalValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrora.ReportClasses;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    public partial class XJob : XBase, IXClassifications, Garrora.Interfaces.IHasCloudStatus, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument
    {

        #region User Defined Properties and functions

        #region Scalars and Cache Locals

        #endregion


        #region Lists


        #region Total Misc
        /// <summary>
        /// Money text of TotalMisc for report columns. When Currency is null, the decimal is
        /// rendered with its plain ToString, so no currency format is applied. Otherwise
        /// Currency.DisplayFormat is used as the format string. Reading this getter makes TotalMisc
        /// compute if it has not already. The string then stays cached, even if TotalMisc is
        /// recomputed later, until TotalMiscFormatted_CACHED is cleared.
        /// </summary>
        [XPropertyDependency("this", nameof(Currency), nameof(TotalMisc))]
        [GarroraReportOptions(true, false, "Total Misc (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalMiscFormatted
        {
            get
            {
                // The flag, not the field, decides whether to recompute, so a cached empty or
                // default string is still returned as is.
                if (!TotalMiscFormatted_CACHED)
                {
                    if (Currency == null) _TotalMiscFormatted = TotalMisc.ToString();
                    else _TotalMiscFormatted = TotalMisc.ToString(Currency.DisplayFormat);

                    // The flag is set only after the field is written, so if ToString throws, the
                    // flag stays false and the next read tries again.
                    TotalMiscFormatted_CACHED = true;
                }
                return _TotalMiscFormatted;
            }
        }
        /// <summary>
        /// Sums Total of job items whose ItemType equals "MISC". The == comparison is ordinal and
        /// case-sensitive, so "misc" is not counted. With JobItems null, or no items of that type,
        /// the result is 0 rather than null. Example: MISC items with totals 12.50 and 7.50 plus a
        /// TIME item of 40 give 20.00.
        /// </summary>
        [XPropertyDependency(nameof(JobItems), nameof(XJobItem.Total), nameof(XJobItem.ItemType))]
        public decimal TotalMisc
        {
            get
            {
                if (!TotalMisc_CACHED)
                {
                    // Reset before summing so that a recomputation after the flag is cleared does
                    // not add onto the previous total.
                    _TotalMisc = 0;
                    if (JobItems != null)
                    {
                        foreach (var jobItem in JobItems.FindAll(o => o.ItemType == "MISC"))
                        {
                            // Decimal addition throws OverflowException rather than wrapping if
                            // the running sum passes the range of decimal.
                            _TotalMisc += jobItem.Total;
                        }
                    }
                    TotalMisc_CACHED = true;
                }
                return _TotalMisc;
            }
        }
        #endregion
        #region Total Materials Cost
        /// <summary>
        /// Formats TotalMaterialCost with the same rule as TotalMiscFormatted: default ToString
        /// without a Currency, and Currency.DisplayFormat with one.
        /// </summary>
        [XPropertyDependency("this", nameof(Currency), nameof(TotalMaterialCost))]
        [GarroraReportOptions(true, false, "Total Materials Cost (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalMaterialCostFormatted
        {
            get
            {
                if (!TotalMaterialCostFormatted_CACHED)
                {
                    if (Currency == null) _TotalMaterialCostFormatted = TotalMaterialCost.ToString();
                    else _TotalMaterialCostFormatted = TotalMaterialCost.ToString(Currency.DisplayFormat);

                    TotalMaterialCostFormatted_CACHED = true;
                }
                return _TotalMaterialCostFormatted;
            }
        }
        /// <summary>
        /// Sums CostTotal, not Total, of items whose ItemType is exactly "MATERIAL". Example: two
        /// MATERIAL items with CostTotal 30 and 45 give 75. A null JobItems or no matching items
        /// gives 0.
        /// </summary>
        [XPropertyDependency(nameof(JobItems), nameof(XJobItem.CostTotal), nameof(XJobItem.ItemType))]
        public decimal TotalMaterialCost
        {
            get
            {
                if (!TotalMaterialCost_CACHED)
                {
                    // Starting from 0 means this property never returns null, unlike the nullable
                    // quote totals further down.
                    _TotalMaterialCost = 0;
                    if (JobItems != null)
                    {
                        foreach (var jobItem in JobItems.FindAll(o => o.ItemType == "MATERIAL"))
                        {
                            _TotalMaterialCost += jobItem.CostTotal;
                        }
                    }
                    TotalMaterialCost_CACHED = true;
                }
                return _TotalMaterialCost;
            }
        }
        #endregion
        #region Total Labour Cost
        /// <summary>
        /// The report label calls this labour cost, while the value comes from TotalTimeCost. It is
        /// formatted like the other totals, with a fallback to plain ToString when Currency is
        /// null.
        /// </summary>
        [XPropertyDependency("this", nameof(Currency), nameof(TotalTimeCost))]
        [GarroraReportOptions(true, false, "Total Labour Cost (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalTimeCostFormatted
        {
            get
            {
                if (!TotalTimeCostFormatted_CACHED)
                {
                    if (Currency == null) _TotalTimeCostFormatted = TotalTimeCost.ToString();
                    else _TotalTimeCostFormatted = TotalTimeCost.ToString(Currency.DisplayFormat);

                    TotalTimeCostFormatted_CACHED = true;
                }
                return _TotalTimeCostFormatted;
            }
        }
        /// <summary>
        /// Sums CostTotal over items with ItemType "TIME". Example: TIME items costing 80 and 20
        /// give 100, and MATERIAL or MISC items beside them are ignored.
        /// </summary>
        [XPropertyDependency(nameof(JobItems), nameof(XJobItem.CostTotal), nameof(XJobItem.ItemType))]
        public decimal TotalTimeCost
        {
            get
            {
                if (!TotalTimeCost_CACHED)
                {
                    _TotalTimeCost = 0;
                    if (JobItems != null)
                    {
                        foreach (var jobItem in JobItems.FindAll(o => o.ItemType == "TIME"))
                        {
                            _TotalTimeCost += jobItem.CostTotal;
                        }
                    }
                    TotalTimeCost_CACHED = true;
                }
                return _TotalTimeCost;
            }
        }
        #endregion
        #region Total Misc Cost
        /// <summary>
        /// Formats TotalMiscCost with the same Currency rule as the other formatted totals. Like
        /// them, it stays cached separately from the number it reads.
        /// </summary>
        [XPropertyDependency("this", nameof(Currency), nameof(TotalMiscCost))]
        [GarroraReportOptions(true, false, "Total Misc Cost (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        public string TotalMiscCostFormatted
        {
            get
            {
                if (!TotalMiscCostFormatted_CACHED)
                {
                    if (Currency == null) _TotalMiscCostFormatted = TotalMiscCost.ToString();
                    else _TotalMiscCostFormatted = TotalMiscCost.ToString(Currency.DisplayFormat);

                    TotalMiscCostFormatted_CACHED = true;
                }
                return _TotalMiscCostFormatted;
            }
        }
        /// <summary>
        /// Uses the same "MISC" filter as TotalMisc but sums CostTotal instead of Total. Example:
        /// one MISC item with Total 100 and CostTotal 60 gives TotalMisc 100 and TotalMiscCost 60.
        /// </summary>
        [XPropertyDependency(nameof(JobItems), nameof(XJobItem.CostTotal), nameof(XJobItem.ItemType))]
        public decimal TotalMiscCost
        {
            get
            {
                if (!TotalMiscCost_CACHED)
                {
                    _TotalMiscCost = 0;
                    if (JobItems != null)
                    {
                        foreach (var jobItem in JobItems.FindAll(o => o.ItemType == "MISC"))
                        {
                            _TotalMiscCost += jobItem.CostTotal;
                        }
                    }
                    TotalMiscCost_CACHED = true;
                }
                return _TotalMiscCost;
            }
        }
        #endregion
        #endregion
        #region Embeds

        // try to obtain a combined EquipmentReference from all of the items in the EquipmentLinks
        [XPropertyDependency(nameof(EquipmentLinks), nameof(XEquipmentLink.EquipmentReference))]
        [GarroraReportOptions(true, false, "Equipment Reference")]
        [XGroupable]
        public string EquipmentReference
        {
            get
            {
                if (!EquipmentReference_CACHED)
                {
                    // Counts how many links share each distinct reference. The default string
                    // comparer is ordinal and case-sensitive, so "AB1" and "ab1" are counted as
                    // two separate values.
                    var occurrencesDict = new Dictionary<string, int>();

                    // With EquipmentLinks null or empty, the dictionary stays empty and the result
                    // below is an empty string, not null.
                    if (EquipmentLinks != null && EquipmentLinks.Count > 0)
                    {
                        // Links whose reference is null or empty are left out entirely, so they
                        // add no count and no blank segment.
                        foreach (var equipmentLink in EquipmentLinks.FindAll(o => !String.IsNullOrEmpty(o.EquipmentReference)))
                        {
                            if (occurrencesDict.ContainsKey(equipmentLink.EquipmentReference))
                            {
                                occurrencesDict[equipmentLink.EquipmentReference] = occurrencesDict[equipmentLink.EquipmentReference] + 1;
                            }
                            else
                            {
                                occurrencesDict.Add(equipmentLink.EquipmentReference, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var kvp in occurrencesDict)
                    {
                        // A value seen once is written bare, and a repeated value gets a count
                        // suffix. Example: references A, B, A give entries A=2 and B=1, rendered
                        // as A(x2) and B.
                        var text = (kvp.Value == 1) ? kvp.Key : kvp.Key + "(x" + kvp.Value + ")";
                        // The separator is placed before every segment but the first, so the
                        // result has none at its start or end. Segments follow the dictionary's
                        // enumeration order.
                        sb.Append(sb.Length == 0 ? text : MULTIPLE_SEPARATOR + text);
                    }

                    // Rebuilt from scratch each time the flag is clear, so stale segments from an
                    // earlier computation never remain.
                    _EquipmentReference = sb.ToString();

                    EquipmentReference_CACHED = true;
                }
                return _EquipmentReference;
            }
        }

        // try to obtain a combined EquipmentMake from all of the items in the EquipmentLinks
        [XPropertyDependency(nameof(EquipmentLinks), nameof(XEquipmentLink.EquipmentMake))]
        [GarroraReportOptions(true, false, "Equipment Make")]
        [XGroupable]
        public string EquipmentMake
        {
            get
            {
                // Counts and joins EquipmentMake with the same rules as EquipmentReference: empty
                // values skipped, and repeats suffixed with their count. Example: makes X, X, X
                // give X(x3).
                if (!EquipmentMake_CACHED)
                {
                    var occurrencesDict = new Dictionary<string, int>();

                    if (EquipmentLinks != null && EquipmentLinks.Count > 0)
                    {
                        // Only links with a non-empty make are counted. A link can therefore add
                        // to EquipmentReference without adding anything here.
                        foreach (var equipmentLink in EquipmentLinks.FindAll(o => !String.IsNullOrEmpty(o.EquipmentMake)))
                        {
                            if (occurrencesDict.ContainsKey(equipmentLink.EquipmentMake))
                            {
                                occurrencesDict[equipmentLink.EquipmentMake] = occurrencesDict[equipmentLink.EquipmentMake] + 1;
                            }
                            else
                            {
                                occurrencesDict.Add(equipmentLink.EquipmentMake, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var kvp in occurrencesDict)
                    {
                        // Example: makes X, Y give X and Y each written bare, joined by
                        // MULTIPLE_SEPARATOR.
                        var text = (kvp.Value == 1) ? kvp.Key : kvp.Key + "(x" + kvp.Value + ")";
                        sb.Append(sb.Length == 0 ? text : MULTIPLE_SEPARATOR + text);
                    }

                    _EquipmentMake = sb.ToString();

                    EquipmentMake_CACHED = true;
                }
                return _EquipmentMake;
            }
        }

        // try to obtain a combined EquipmentModel from all of the items in the EquipmentLinks
        [XPropertyDependency(nameof(EquipmentLinks), nameof(XEquipmentLink.EquipmentModel))]
        [GarroraReportOptions(true, false, "Equipment Model")]
        [XGroupable]
        public string EquipmentModel
        {
            get
            {
                // Combines EquipmentModel the same way. Matching is exact and case-sensitive, so
                // models differing only by case each get their own segment.
                if (!EquipmentModel_CACHED)
                {
                    var occurrencesDict = new Dictionary<string, int>();

                    if (EquipmentLinks != null && EquipmentLinks.Count > 0)
                    {
                        foreach (var equipmentLink in EquipmentLinks.FindAll(o => !String.IsNullOrEmpty(o.EquipmentModel)))
                        {
                            if (occurrencesDict.ContainsKey(equipmentLink.EquipmentModel))
                            {
                                occurrencesDict[equipmentLink.EquipmentModel] = occurrencesDict[equipmentLink.EquipmentModel] + 1;
                            }
                            else
                            {
                                occurrencesDict.Add(equipmentLink.EquipmentModel, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var kvp in occurrencesDict)
                    {
                        // A count suffix appears only when the count is 2 or more. A single
                        // occurrence never shows (x1).
                        var text = (kvp.Value == 1) ? kvp.Key : kvp.Key + "(x" + kvp.Value + ")";
                        sb.Append(sb.Length == 0 ? text : MULTIPLE_SEPARATOR + text);
                    }

                    _EquipmentModel = sb.ToString();

                    EquipmentModel_CACHED = true;
                }
                return _EquipmentModel;
            }
        }

        // try to obtain the InstallDate from the most recent EquipmentLink
        [XGroupable]
        [XPropertyDependency(nameof(EquipmentLinks), nameof(XEquipmentLink.InstallDate))]
        [GarroraReportOptions(true, false, "Equipment Install Date")]
        public DateTime? EquipmentInstallDate
        {
            get
            {
                if (!EquipmentInstallDate_CACHED)
                {
                    // When EquipmentLinks is null, nothing is assigned here, so
                    // _EquipmentInstallDate keeps whatever it held before and the flag is still
                    // set below.
                    if (EquipmentLinks != null)
                    {
                        // Only links with an InstallDate are collected. Links without one are
                        // ignored rather than treated as an early or empty date.
                        List<DateTime> dtList = new List<DateTime>();
                        foreach (var item in EquipmentLinks)
                        {
                            if (item.InstallDate.HasValue)
                            {
                                dtList.Add(item.InstallDate.Value);
                            }
                        }
                        // Max picks the latest collected date. The count is checked first because
                        // Enumerable.Max on an empty sequence of a non-nullable type throws
                        // InvalidOperationException. Example: one earlier and one later install
                        // date give the later one.
                        if (dtList.Count > 0)
                            _EquipmentInstallDate = dtList.Max();
                        else
                            _EquipmentInstallDate = null;
                    }
                    EquipmentInstallDate_CACHED = true;
                }
                return _EquipmentInstallDate;
            }
        }

        // try to obtain a combined EquipmentPlantLocation from all of the items in the EquipmentLinks
        [XPropertyDependency(nameof(EquipmentLinks), nameof(XEquipmentLink.EquipmentPlantLocation))]
        [GarroraReportOptions(true, false, "Equipment Plant Location")]
        [XGroupable]
        public string EquipmentPlantLocation
        {
            get
            {
                // Combines EquipmentPlantLocation using the same counting and joining as the other
                // equipment summaries, with null and empty locations skipped.
                if (!EquipmentPlantLocation_CACHED)
                {
                    var occurrencesDict = new Dictionary<string, int>();

                    if (EquipmentLinks != null && EquipmentLinks.Count > 0)
                    {
                        foreach (var equipmentLink in EquipmentLinks.FindAll(o => !String.IsNullOrEmpty(o.EquipmentPlantLocation)))
                        {
                            if (occurrencesDict.ContainsKey(equipmentLink.EquipmentPlantLocation))
                            {
                                occurrencesDict[equipmentLink.EquipmentPlantLocation] = occurrencesDict[equipmentLink.EquipmentPlantLocation] + 1;
                            }
                            else
                            {
                                occurrencesDict.Add(equipmentLink.EquipmentPlantLocation, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var kvp in occurrencesDict)
                    {
                        // Example: locations L1, L1, L2, L1 give L1=3 and L2=1, rendered as L1(x3)
                        // and L2 joined by the separator.
                        var text = (kvp.Value == 1) ? kvp.Key : kvp.Key + "(x" + kvp.Value + ")";
                        sb.Append(sb.Length == 0 ? text : MULTIPLE_SEPARATOR + text);
                    }

                    _EquipmentPlantLocation = sb.ToString();

                    EquipmentPlantLocation_CACHED = true;
                }
                return _EquipmentPlantLocation;
            }
        }

        // try to obtain a combined EquipmentSerial from all of the items in the EquipmentLinks
        [XPropertyDependency(nameof(EquipmentLinks), nameof(XEquipmentLink.EquipmentSerial))]
        [GarroraReportOptions(true, false, "Equipment Serial")]
        [XGroupable]
        public string EquipmentSerial
        {
            get
            {
                // Combines EquipmentSerial the same way. Links sharing one serial collapse into a
                // single segment with a count.
                if (!EquipmentSerial_CACHED)
                {
                    var occurrencesDict = new Dictionary<string, int>();

                    if (EquipmentLinks != null && EquipmentLinks.Count > 0)
                    {
                        foreach (var equipmentLink in EquipmentLinks.FindAll(o => !String.IsNullOrEmpty(o.EquipmentSerial)))
                        {
                            if (occurrencesDict.ContainsKey(equipmentLink.EquipmentSerial))
                            {
                                occurrencesDict[equipmentLink.EquipmentSerial] = occurrencesDict[equipmentLink.EquipmentSerial] + 1;
                            }
                            else
                            {
                                occurrencesDict.Add(equipmentLink.EquipmentSerial, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var kvp in occurrencesDict)
                    {
                        // Example: serials S1 and S1 from two links give S1(x2). A third link with
                        // an empty serial leaves the text unchanged.
                        var text = (kvp.Value == 1) ? kvp.Key : kvp.Key + "(x" + kvp.Value + ")";
                        sb.Append(sb.Length == 0 ? text : MULTIPLE_SEPARATOR + text);
                    }

                    _EquipmentSerial = sb.ToString();

                    EquipmentSerial_CACHED = true;
                }
                return _EquipmentSerial;
            }
        }

        // try to obtain a combined EquipmentDescription from all of the items in the EquipmentLinks
        [XPropertyDependency(nameof(EquipmentLinks), nameof(XEquipmentLink.EquipmentDescription))]
        [GarroraReportOptions(true, false, "Equipment Description")]
        [XGroupable]
        public string EquipmentDescription
        {
            get
            {
                // Combines EquipmentDescription the same way as the other equipment summaries. An
                // empty description on every link gives an empty string.
                if (!EquipmentDescription_CACHED)
                {
                    var occurrencesDict = new Dictionary<string, int>();

                    if (EquipmentLinks != null && EquipmentLinks.Count > 0)
                    {
                        foreach (var equipmentLink in EquipmentLinks.FindAll(o => !String.IsNullOrEmpty(o.EquipmentDescription)))
                        {
                            if (occurrencesDict.ContainsKey(equipmentLink.EquipmentDescription))
                            {
                                occurrencesDict[equipmentLink.EquipmentDescription] = occurrencesDict[equipmentLink.EquipmentDescription] + 1;
                            }
                            else
                            {
                                occurrencesDict.Add(equipmentLink.EquipmentDescription, 1);
                            }
                        }
                    }
                    var sb = new StringBuilder();
                    foreach (var kvp in occurrencesDict)
                    {
                        // Descriptions are compared whole and case-sensitively, so a trailing
                        // space makes two otherwise equal descriptions separate segments.
                        var text = (kvp.Value == 1) ? kvp.Key : kvp.Key + "(x" + kvp.Value + ")";
                        sb.Append(sb.Length == 0 ? text : MULTIPLE_SEPARATOR + text);
                    }

                    _EquipmentDescription = sb.ToString();

                    EquipmentDescription_CACHED = true;
                }
                return _EquipmentDescription;
            }
        }

        /// <summary>
        /// Joins the EngineerName of each planning, with each distinct name written once in order
        /// of first appearance. Unlike the equipment summaries, repeats get no count suffix.
        /// Example: plannings for names P, Q, P give P, then the separator, then Q.
        /// </summary>
        [XPropertyDependency(nameof(EngineerPlanning), nameof(XEngineerPlanning.EngineerName))]
        [GarroraReportOptions(true, false, "Engineer/s")]
        [XGroupable]
        public string EngineerPlanningNames
        {
            get
            {
                if (!EngineerPlanningNames_CACHED)
                {
                    // Despite its name this is a list. Contains scans it linearly, so the
                    // comparison work grows with the square of the number of plannings.
                    List<string> verifiedDict = new List<string>();
                    var sb = new StringBuilder();

                    if (EngineerPlanning != null && EngineerPlanning.Count > 0)
                    {
                        foreach (var item in EngineerPlanning)
                        {
                            if (!verifiedDict.Contains(item.EngineerName))
                            {
                                // The separator goes before every name but the first, so the text
                                // has none at its start or end.
                                sb.Append(sb.Length == 0 ? item.EngineerName : MULTIPLE_SEPARATOR + item.EngineerName);
                                verifiedDict.Add(item.EngineerName);
                            }
                        }
                    }
                    // An empty or null EngineerPlanning yields an empty string.
                    _EngineerPlanningNames = sb.ToString();

                    EngineerPlanningNames_CACHED = true;
                }
                return _EngineerPlanningNames;
            }
        }

        /// <summary>
        /// Not cached: EngineerPlanning is evaluated on every read. The property is false for both
        /// a null and an empty collection.
        /// </summary>
        [XPropertyDependency(nameof(EngineerPlanning), nameof(XEngineerPlanning.ID))]
        public bool HasEngineerPlannings
        {
            get
            {
                return EngineerPlanning != null && EngineerPlanning.Count > 0;
            }
        }


        /// <summary>
        /// Sums the callout charges of the quotes in EffectiveQuoteLinkers. Each charge is
        /// converted when both the quote's currency and DefaultCurrency are set. The result is
        /// null, not 0, when no quote contributes. The aggregate attribute lists AVG, MIN, MAX and
        /// SUM, and the report summary type is Custom.
        /// </summary>
        [XAggregateFuntion(
           PropertyContainer.eAggregateFunctionType.AVG,
           PropertyContainer.eAggregateFunctionType.MIN,
           PropertyContainer.eAggregateFunctionType.MAX,
           PropertyContainer.eAggregateFunctionType.SUM
       )]
        [GarroraReportOptions(
            true,
            false,
            "Quote Callout",
            GarroraReportOptions.eDisplayFormat.Money,
            GarroraReportOptions.eSummaryType.Custom
        )]
        public decimal? QuoteCalloutCharge
        {
            get
            {
                if (!QuoteCalloutCharge_CACHED)
                {
                    // Starts null so that a job with no callout charge on any quote can be told
                    // apart from a real zero total.
                    decimal? quoteCalloutChargeTotal = null;

                    if (EffectiveQuoteLinkers != null)
                    {
                        foreach (var quoteLinker in EffectiveQuoteLinkers)
                        {
                            // Linkers without a callout charge are neither added nor registered.
                            if (quoteLinker.QuoteCalloutCharge != null)
                            {
                                // If CustomValueRegistered reports this QuoteID for this key, the
                                // quote adds nothing to this total and is not registered again.
                                if (!CustomValueRegistered("QuoteCalloutCharge", typeof(XQuote), quoteLinker.QuoteID))
                                {
                                    // Starts as the raw charge. It is replaced only when both
                                    // currencies are known, otherwise the quote's own figure is
                                    // added unconverted.
                                    var thisQuoteCalloutCharge = quoteLinker.QuoteCalloutCharge.Value;

                                    // do currency conversion if required
                                    var fromCurrencyExchangeRate = 1M;
                                    // A missing quote exchange rate is taken as 1. Example: a
                                    // charge of 100 with a null rate reaches the conversion as 100
                                    // at rate 1.
                                    if (quoteLinker.QuoteExchangeRate != null) fromCurrencyExchangeRate = quoteLinker.QuoteExchangeRate.Value;
                                    // The conversion receives the quote's currency ID and rate
                                    // plus DefaultCurrency's ID and rate. It is given the original
                                    // QuoteCalloutCharge value.
                                    if (quoteLinker.QuoteCurrency != null && DefaultCurrency != null) thisQuoteCalloutCharge =
                                            Utils.ConvertBetweenExchangeRates(quoteLinker.QuoteCalloutCharge.Value,
                                                quoteLinker.QuoteCurrency.ID,
                                                fromCurrencyExchangeRate,
                                                DefaultCurrency.ID,
                                                DefaultCurrency.ExchangeRate);
                                    // The first contributing quote replaces null, and later ones
                                    // add to it. Example: converted charges of 50 and 25 give 75.
                                    if (quoteCalloutChargeTotal != null)
                                        quoteCalloutChargeTotal += thisQuoteCalloutCharge;
                                    else
                                        quoteCalloutChargeTotal = thisQuoteCalloutCharge;

                                    // The value registered is the converted one, the same figure
                                    // just added to the total, keyed by the quote's QuoteID.
                                    RegisterCustomTotalValue("QuoteCalloutCharge", quoteLinker.QuoteID, thisQuoteCalloutCharge, typeof(XJob), typeof(XQuote));
                                }
                            }
                        }
                    }

                    _QuoteCalloutCharge = quoteCalloutChargeTotal;

                    QuoteCalloutCharge_CACHED = true;
                }
                return _QuoteCalloutCharge;
            }
        }

        /// <summary>
        /// The latest QuoteDate among EffectiveQuoteLinkers, or null when no linker has a date. The
        /// dependencies name QuoteLinkers for SQL Server and QuoteLinkers1 and QuoteLinkers2 for
        /// Access, while the value itself is read from EffectiveQuoteLinkers.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX
        )]
        [GarroraReportOptions(true, false, "Quote Date")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, nameof(QuoteLinkers), nameof(XVQuoteLinker.QuoteDate))]
        [XPropertyDependency(Core.eDatabaseType.Access, nameof(QuoteLinkers1), nameof(XVQuoteLinker.QuoteDate))]
        [XPropertyDependency(Core.eDatabaseType.Access, nameof(QuoteLinkers2), nameof(XVQuoteLinker.QuoteDate))]
        public DateTime? QuoteDate_DateTime
        {
            get
            {
                if (!QuoteDate_DateTime_CACHED)
                {
                    // Null until the first dated quote, which is then kept without any comparison.
                    DateTime? quoteTotalMax = null;

                    if (EffectiveQuoteLinkers != null)
                    {
                        foreach (var quoteLinker in EffectiveQuoteLinkers)
                        {
                            if (quoteLinker.QuoteDate != null)
                            {
                                if (quoteTotalMax != null)
                                {
                                    // A date equal to or earlier than the one already kept is
                                    // skipped, so the loop ends holding the latest quote date.
                                    // For example, dates of the 5th, 2nd and 9th leave the 9th.
                                    if (quoteLinker.QuoteDate.Value <= quoteTotalMax.Value)
                                    {
                                        continue;
                                    }
                                }
                                quoteTotalMax = quoteLinker.QuoteDate.Value;
                            }
                        }
                    }

                    // Stays null when EffectiveQuoteLinkers is null or none of its linkers has a
                    // date.
                    _QuoteDate_DateTime = quoteTotalMax;

                    QuoteDate_DateTime_CACHED = true;
                }
                return _QuoteDate_DateTime;
            }
        }

        /// <summary>
        /// Distinct quote dates as short-date text, joined with MULTIPLE_SEPARATOR in linker order.
        /// The result is an empty string when no linker has a date.
        /// </summary>
        [GarroraReportOptions(true, false, "Quote Dates (multiple quotes)")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, nameof(QuoteLinkers), nameof(XVQuoteLinker.QuoteDate))]
        [XPropertyDependency(Core.eDatabaseType.Access, nameof(QuoteLinkers1), nameof(XVQuoteLinker.QuoteDate))]
        [XPropertyDependency(Core.eDatabaseType.Access, nameof(QuoteLinkers2), nameof(XVQuoteLinker.QuoteDate))]
        public string QuoteDate
        {
            get
            {
                if (!QuoteDate_CACHED)
                {
                    // The set holds full DateTime values, so two quotes on the same day at
                    // different times both pass and print the same text twice.
                    HashSet<DateTime> verifiedDict = new HashSet<DateTime>();
                    var sb = new StringBuilder();

                    if (EffectiveQuoteLinkers != null)
                    {
                        foreach (var quoteLinker in EffectiveQuoteLinkers)
                        {
                            if (quoteLinker.QuoteDate != null)
                            {
                                if (!verifiedDict.Contains(quoteLinker.QuoteDate.Value))
                                {
                                    // ToString("d") uses the current culture's short date pattern,
                                    // so the same dates read differently under different locales.
                                    sb.Append(sb.Length == 0 ? quoteLinker.QuoteDate.Value.ToString("d") : MULTIPLE_SEPARATOR + quoteLinker.QuoteDate.Value.ToString("d"));
                                    verifiedDict.Add(quoteLinker.QuoteDate.Value);
                                }
                            }
                        }
                    }

                    _QuoteDate = sb.ToString();

                    QuoteDate_CACHED = true;
                }
                return _QuoteDate;
            }
        }

        /// <summary>
        /// Quote numbers of every linker that has one, joined in order with no deduplication, so
        /// two linkers for the same quote show its number twice. The result is an empty string when
        /// none has a number.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Quote No")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX
        )]
        public string QuoteNumber
        {
            get
            {
                if (!QuoteNumber_CACHED)
                {
                    var sb = new StringBuilder();

                    if (EffectiveQuoteLinkers != null)
                    {
                        foreach (var quoteLinker in EffectiveQuoteLinkers)
                        {
                            if (quoteLinker.QuoteNumber != null)
                            {
                                // Text comes from the number's own ToString, so its form follows
                                // that type's default formatting.
                                sb.Append(sb.Length == 0 ? quoteLinker.QuoteNumber.ToString() : MULTIPLE_SEPARATOR + quoteLinker.QuoteNumber.ToString());
                            }
                        }
                    }
                    _QuoteNumber = sb.ToString();

                    QuoteNumber_CACHED = true;
                }
                return _QuoteNumber;
            }
        }

        /// <summary>
        /// Built the same way as QuoteCalloutCharge but over QuoteTotal, under the key
        /// "QuoteTotalNativeCurrency". Each quote's total is converted into DefaultCurrency when
        /// both currencies are set, and the sum stays null if nothing contributes. The dependency
        /// attributes list DefaultCurrency and the linkers' total, currency, rate and ID fields for
        /// each database type.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM
        )]
        [GarroraReportOptions(
            true,
            false,
            "Quote Total",
            GarroraReportOptions.eDisplayFormat.Money,
            GarroraReportOptions.eSummaryType.Custom
        )]
        [XPropertyDependency("this", nameof(DefaultCurrency))]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, nameof(QuoteLinkers), nameof(XVQuoteLinker.QuoteTotal), nameof(XVQuoteLinker.QuoteCurrency), nameof(XVQuoteLinker.QuoteExchangeRate), nameof(XVQuoteLinker.QuoteID))]
        [XPropertyDependency(Core.eDatabaseType.Access, nameof(QuoteLinkers1), nameof(XVQuoteLinker.QuoteTotal), nameof(XVQuoteLinker.QuoteCurrency), nameof(XVQuoteLinker.QuoteExchangeRate), nameof(XVQuoteLinker.QuoteID))]
        [XPropertyDependency(Core.eDatabaseType.Access, nameof(QuoteLinkers2), nameof(XVQuoteLinker.QuoteTotal), nameof(XVQuoteLinker.QuoteCurrency), nameof(XVQuoteLinker.QuoteExchangeRate), nameof(XVQuoteLinker.QuoteID))]
        public decimal? QuoteTotalNativeCurrency
        {
            get
            {
                if (!QuoteTotalNativeCurrency_CACHED)
                {
                    decimal? quoteTotalTotal = null;

                    if (EffectiveQuoteLinkers != null)
                    {
                        foreach (var quoteLinker in EffectiveQuoteLinkers)
                        {
                            if (quoteLinker.QuoteTotal != null)
                            {
                                // A quote already registered under this key and QuoteID is
                                // skipped, so it adds nothing here.
                                if (!CustomValueRegistered("QuoteTotalNativeCurrency", typeof(XQuote), quoteLinker.QuoteID))
                                {
                                    // A null quote rate falls back to 1. Example: a total of 200
                                    // with a null rate and both currencies set goes to conversion
                                    // as 200 at rate 1.
                                    var fromCurrencyExchangeRate = 1M;
                                    if (quoteLinker.QuoteExchangeRate != null) fromCurrencyExchangeRate = quoteLinker.QuoteExchangeRate.Value;
                                    // Kept raw when QuoteCurrency or DefaultCurrency is null.
                                    // Example: 200 with no QuoteCurrency is added as 200,
                                    // unchanged.
                                    var thisQuoteTotal = quoteLinker.QuoteTotal.Value;
                                    // do currency conversion if required
                                    if (quoteLinker.QuoteCurrency != null && DefaultCurrency != null) thisQuoteTotal =
                                            Utils.ConvertBetweenExchangeRates(quoteLinker.QuoteTotal.Value,
                                                quoteLinker.QuoteCurrency.ID, fromCurrencyExchangeRate,
                                                DefaultCurrency.ID, DefaultCurrency.ExchangeRate);




                                    // Example: converted totals of 120 and 80 give 200, while no
                                    // contributing quote leaves null.
                                    if (quoteTotalTotal != null)
                                        quoteTotalTotal += thisQuoteTotal;
                                    else
                                        quoteTotalTotal = thisQuoteTotal;

                                    // Registers the converted figure per QuoteID, the same value
                                    // added to the sum.
                                    RegisterCustomTotalValue("QuoteTotalNativeCurrency", quoteLinker.QuoteID, thisQuoteTotal, typeof(XJob), typeof(XQuote));
                                }
                            }
                        }
                    }

                    _QuoteTotalNativeCurrency = quoteTotalTotal;
                    QuoteTotalNativeCurrency_CACHED = true;
                }
                return _QuoteTotalNativeCurrency;
            }
        }





        /// <summary>
        /// Sums each quote's QuoteTotalMaterials under the key "QuoteTotalMaterialsNativeCurrency",
        /// with the same conversion, skip and registration steps as QuoteTotalNativeCurrency. Its
        /// dependency attribute names only DefaultCurrency and no linker fields.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM
        )]
        [GarroraReportOptions(
            true,
            false,
            "Quote Total Materials",
            GarroraReportOptions.eDisplayFormat.Money,
            GarroraReportOptions.eSummaryType.Custom
        )]
        [XPropertyDependency("this", nameof(DefaultCurrency))]
        public decimal? QuoteTotalMaterialsNativeCurrency
        {
            get
            {
                if (!QuoteTotalMaterialsNativeCurrency_CACHED)
                {
                    decimal? quoteTotalTotal = null;

                    if (EffectiveQuoteLinkers != null)
                    {
                        foreach (var quoteLinker in EffectiveQuoteLinkers)
                        {
                            // Linkers without a materials total are neither summed nor registered.
                            if (quoteLinker.QuoteTotalMaterials != null)
                            {
                                // Skips quotes already registered under this key, so they are not
                                // added again.
                                if (!CustomValueRegistered("QuoteTotalMaterialsNativeCurrency", typeof(XQuote), quoteLinker.QuoteID))
                                {
                                    var fromCurrencyExchangeRate = 1M;
                                    if (quoteLinker.QuoteExchangeRate != null) fromCurrencyExchangeRate = quoteLinker.QuoteExchangeRate.Value;
                                    // Taken raw, and replaced by the converted value only when
                                    // both QuoteCurrency and DefaultCurrency are set. The rate
                                    // above defaults to 1.
                                    var thisQuoteTotal = quoteLinker.QuoteTotalMaterials.Value;
                                    // do currency conversion if required
                                    if (quoteLinker.QuoteCurrency != null && DefaultCurrency != null) thisQuoteTotal =
                                            Utils.ConvertBetweenExchangeRates(quoteLinker.QuoteTotalMaterials.Value,
                                                quoteLinker.QuoteCurrency.ID, fromCurrencyExchangeRate,
                                                DefaultCurrency.ID, DefaultCurrency.ExchangeRate);

                                    // The first materials total replaces null, and later ones add.
                                    // Example: 30 and 15 give 45.
                                    if (quoteTotalTotal != null)
                                        quoteTotalTotal += thisQuoteTotal;
                                    else
                                        quoteTotalTotal = thisQuoteTotal;

                                    // The converted materials figure is recorded per QuoteID with
                                    // XJob and XQuote as types.
                                    RegisterCustomTotalValue("QuoteTotalMaterialsNativeCurrency", quoteLinker.QuoteID, thisQuoteTotal, typeof(XJob), typeof(XQuote));
                                }
                            }
                        }
                    }

                    // Null when EffectiveQuoteLinkers is null or no linker added a materials
                    // total.
                    _QuoteTotalMaterialsNativeCurrency = quoteTotalTotal;
                    QuoteTotalMaterialsNativeCurrency_CACHED = true;
                }
                return _QuoteTotalMaterialsNativeCurrency;
            }
        }


        #endregion

#endregion
    }
}
