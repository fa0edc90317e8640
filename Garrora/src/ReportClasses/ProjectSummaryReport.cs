/*
 * Summarizes a list of projects for reporting. The constructor walks the records once, adding six
 * money totals and keeping a running maximum of each, and turns the actual and estimated margin
 * percentages into fractions with their own minimum, maximum and sum. It then divides by the
 * record count to get the averages. All of these figures are stored, while the three margin
 * amounts are worked out from the stored totals each time they are read. Each public figure
 * carries a GarroraReportOptions attribute with its caption and display format. The static GetList
 * runs a project search, hands the results to BreakupListsByGroups and builds one report per
 * non-empty list it returns, optionally posting stage messages through progressDelegate.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Search;
using Garrora.Interfaces;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// Class that provides calculated properties for Lists from a list of ProjectItems
    /// </summary>
    public class ProjectSummaryReport : ReportSuperObject, IPrintReportSuperObject
    {
        /// <summary>
        /// Holds the caller's list itself, so Count, FirstObject and the averages all describe the
        /// same records passed to the constructor.
        /// </summary>
        private List<TProject> _Results;
        /// <summary>
        /// Defined Grouping Fields
        /// </summary>
        /// <param name="projects"></param>
        /// <param name="groupFields"></param>
        public ProjectSummaryReport(List<TProject> projects, List<String> groupFields)
        {
            // Every figure below is computed once here; later changes to the passed list change
            // Count and Projects but not the totals or averages.
            this._Results = projects;
            // Keeps the caller's list of group field names as the same object, so it is shared
            // with whoever passed it; GetList passes one list to every report it builds.
            this._GroupFields = groupFields;

            // Every sum starts at 0, so an empty project list leaves all totals at 0 and the loop
            // below simply does not run.
            _Total = 0;
            _TotalCost = 0;
            _TotalQuoted = 0;
            _TotalCostQuoted = 0;
            _TotalEstimated = 0;
            _TotalCostEstimated = 0;
            _MaximumTotal = 0;
            // Each maximum starts at 0 but takes the first record's value whatever it is, so a
            // group of all-negative amounts reports its true maximum, not 0.
            bool bTotalInitialized = false;
            this._MaximumTotalCost = 0;
            bool bTotalCostInitialized = false;
            this._MaximumTotalQuoted = 0;
            bool bTotalQuotedInitialized = false;
            this._MaximumTotalCostQuoted = 0;
            bool bTotalCostQuotedInitialized = false;
            this._MaximumTotalEstimated = 0;
            bool bTotalEstimatedInitialized = false;
            this._MaximumTotalCostEstimated = 0;
            bool bTotalCostEstimatedInitialized = false;

            // Margin extremes stay null until some record has a margin, so a group with no margins
            // shows blank rather than 0%.
            this._MinimumActualMarginPC = null;
            this._MaximumActualMarginPC = null;
            this._MinimumEstimatedMarginPC = null;
            this._MaximumEstimatedMarginPC = null;

            this._AverageTotal = 0;
            this._AverageTotalCost = 0;
            this._AverageTotalQuoted = 0;
            this._AverageTotalCostQuoted = 0;
            this._AverageTotalEstimated = 0;
            this._AverageTotalCostEstimated = 0;

            this._AverageActualMarginPC = 0;
            this._AverageEstimatedMarginPC = 0;

            // Sums of the margin fractions, used only to build the two margin averages after the
            // loop.
            decimal TotalActualMarginPC = 0;
            decimal TotalEstimatedMarginPC = 0;

            // One pass builds every figure; the sums, maxima and margin extremes for a record are
            // all updated before moving to the next record.
            foreach (TProject pi in projects)
            {
                // calculate totals
                this._Total += pi.InvoicesTotal;
                // The flag makes the first record set the maximum outright; e.g. InvoicesTotal
                // values -50 then -20 give -50 first, then -20 because -20 > -50, so MaximumTotal
                // ends at -20.
                if (!bTotalInitialized || pi.InvoicesTotal > this._MaximumTotal)
                {
                    this._MaximumTotal = pi.InvoicesTotal;
                    bTotalInitialized = true;
                }

                // A null CostsTotal adds nothing to the total cost; if every record is null,
                // TotalCost and MaximumTotalCost stay 0.
                if (pi.CostsTotal != null)
                {
                    this._TotalCost += pi.CostsTotal.Value;
                    // This flag is set only once a non-null cost is seen, so the first project
                    // that has a cost sets the maximum even if earlier projects had none.
                    if (!bTotalCostInitialized || pi.CostsTotal.Value > this._MaximumTotalCost)
                    {
                        this._MaximumTotalCost = pi.CostsTotal.Value;
                        bTotalCostInitialized = true;
                    }
                }

                // Quoted figures are added with no null check, unlike CostsTotal above, so every
                // record contributes to the quoted sum and maximum.
                this._TotalQuoted += pi.MainQuoteTotal;
                if (!bTotalQuotedInitialized || pi.MainQuoteTotal > this._MaximumTotalQuoted)
                {
                    this._MaximumTotalQuoted = pi.MainQuoteTotal;
                    bTotalQuotedInitialized = true;
                }

                this._TotalCostQuoted += pi.MainQuoteTotalCost;
                if (!bTotalCostQuotedInitialized || pi.MainQuoteTotalCost > this._MaximumTotalCostQuoted)
                {
                    this._MaximumTotalCostQuoted = pi.MainQuoteTotalCost;
                    bTotalCostQuotedInitialized = true;
                }

                // The estimated figures come from the stored native-currency charge and cost, and
                // are summed and maximized the same way as the quoted ones.
                this._TotalEstimated += pi.TotalEstimatedChargeStoredNativeCurrency;
                if (!bTotalEstimatedInitialized || pi.TotalEstimatedChargeStoredNativeCurrency > this._MaximumTotalEstimated)
                {
                    this._MaximumTotalEstimated = pi.TotalEstimatedChargeStoredNativeCurrency;
                    bTotalEstimatedInitialized = true;
                }

                this._TotalCostEstimated += pi.TotalEstimatedCostStoredNativeCurrency;
                if (!bTotalCostEstimatedInitialized || pi.TotalEstimatedCostStoredNativeCurrency > this._MaximumTotalCostEstimated)
                {
                    this._MaximumTotalCostEstimated = pi.TotalEstimatedCostStoredNativeCurrency;
                    bTotalCostEstimatedInitialized = true;
                }

                // margin percentages
                if ( pi.ActualMarginPercent != null )
                {
                    // The first non-null margin sets both the maximum and the minimum, so a group
                    // with one margin has min = max.
                    if (this._MaximumActualMarginPC != null)
                    {
                        // Margins are kept as fractions, the record's percent divided by 100; e.g.
                        // an ActualMarginPercent of 25 is compared and stored as 0.25.
                        if(( pi.ActualMarginPercent.Value / 100 ) > this._MaximumActualMarginPC.Value)
                        {
                            this._MaximumActualMarginPC = pi.ActualMarginPercent.Value / 100;
                        }
                    }
                    else
                    {
                        this._MaximumActualMarginPC = pi.ActualMarginPercent.Value / 100;
                    }

                    // The minimum has its own null check, independent of the maximum, although
                    // both are first set by the same record.
                    if (this._MinimumActualMarginPC != null)
                    {
                        if ((pi.ActualMarginPercent.Value / 100 ) < this._MinimumActualMarginPC.Value)
                        {
                            this._MinimumActualMarginPC = pi.ActualMarginPercent.Value / 100;
                        }
                    }
                    else
                    {
                        this._MinimumActualMarginPC = pi.ActualMarginPercent.Value / 100;
                    }

                    // Only projects with a margin add to this sum, yet the average later divides
                    // by all projects.
                    TotalActualMarginPC += (pi.ActualMarginPercent.Value / 100);
                }

                // Estimated margins follow the same pattern as the actual ones: divide by 100,
                // update max and min, and add to their own sum.
                if ( pi.EstimatedMarginPercent != null )
                {
                    if (this._MaximumEstimatedMarginPC != null)
                    {
                        if (( pi.EstimatedMarginPercent.Value / 100 ) > this._MaximumEstimatedMarginPC.Value)
                        {
                            this._MaximumEstimatedMarginPC = pi.EstimatedMarginPercent.Value / 100;
                        }
                    }
                    else
                    {
                        this._MaximumEstimatedMarginPC = pi.EstimatedMarginPercent.Value / 100;
                    }

                    if (this._MinimumEstimatedMarginPC != null)
                    {
                        if ((pi.EstimatedMarginPercent.Value / 100) < this._MinimumEstimatedMarginPC.Value)
                        {
                            this._MinimumEstimatedMarginPC = pi.EstimatedMarginPercent.Value / 100;
                        }
                    }
                    else
                    {
                        this._MinimumEstimatedMarginPC = pi.EstimatedMarginPercent.Value / 100;
                    }

                    TotalEstimatedMarginPC += (pi.EstimatedMarginPercent.Value / 100);
                }
            }

            // An empty list would divide by zero below, so money averages fall back to 0 and
            // margin averages to null.
            if (projects.Count == 0)
            {
                // The money averages keep their starting value of 0, while the margin averages
                // change from their starting 0 to null, so an empty group shows blank margin
                // averages.
                _AverageTotal = 0;
                _AverageTotalCost = 0;
                _AverageTotalQuoted = 0;
                _AverageTotalCostQuoted = 0;
                _AverageTotalEstimated = 0;
                _AverageTotalCostEstimated = 0;
                _AverageActualMarginPC = null;
                _AverageEstimatedMarginPC = null;
            }
            else
            {
                // Every average divides by the full record count, including records whose cost or
                // margin was null; e.g. margins 20 and null over 2 records give 0.10, not 0.20.
                _AverageTotal = _Total / (decimal)projects.Count;
                // These read the public properties, which return the fields just summed; e.g.
                // TotalCost 900 over 3 projects gives an AverageTotalCost of 300.
                _AverageTotalCost = TotalCost / (decimal)projects.Count;
                _AverageTotalQuoted = TotalQuoted / (decimal)projects.Count;
                _AverageTotalCostQuoted = TotalCostQuoted / (decimal)projects.Count;
                _AverageTotalEstimated = TotalEstimated / (decimal)projects.Count;
                _AverageTotalCostEstimated = TotalCostEstimated / (decimal)projects.Count;

                // Worked case: margins of 10 and 30 percent over 2 projects sum to 0.40, giving an
                // average of 0.20.
                _AverageActualMarginPC = TotalActualMarginPC / (decimal)projects.Count;
                _AverageEstimatedMarginPC = TotalEstimatedMarginPC / (decimal)projects.Count;
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made through it show up in Count
        /// and FirstObject but leave the stored totals unchanged.
        /// </summary>
        public List<TProject> Projects
        {
            get
            {
                return this._Results;
            }
        }

        /// <summary>
        /// Builds a new list on each read, so adding to it does not change this report.
        /// </summary>
        public List<TBase> BaseObjects
        {
            get
            {
                // Each project is passed through ReportSuperObject.ObjectToBase to build the new
                // list, which keeps the same order as _Results.
                return this._Results.ConvertAll<TBase>(ReportSuperObject.ObjectToBase);
            }
        }

        /// <summary>
        /// Classifications come from the first record only, on the assumption that every record in
        /// the group shares them; null when the group is empty.
        /// </summary>
        public TClassificationContainer ClassificationContainer
        {
            get
            {
                // Reading FirstObject first keeps an empty group from reaching the cast below.
                if (this.FirstObject != null)
                {
                    if (this.FirstObject != null)
                    {
                        // Throws InvalidCastException if TProject does not implement
                        // IHasClassifications.
                        return ((IHasClassifications)this.FirstObject).ClassificationContainer;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Null for an empty group, which callers such as ClassificationContainer check before use.
        /// </summary>
        public TProject FirstObject
        {
            get
            {
                // The first object is whatever project was first in the list passed to the
                // constructor; no sorting happens here.
                if ( this._Results.Count == 0 )
                {
                    return null;
                }
                return this._Results[0];
            }
        }

        /// <summary>
        /// Sum of InvoicesTotal over all projects, set once by the constructor.
        /// </summary>
        private decimal _Total;
        [GarroraReportOptions(true,true,"Total",GarroraReportOptions.eDisplayFormat.Money,GarroraReportOptions.eSummaryType.Sum,GarroraReportOptions.eUsage.ListsAndReports,GarroraReportOptions.eAlignment.Default)]
        public decimal Total
        {
            get
            {
                return this._Total;
            }
        }
        /// <summary>
        /// Stays 0 for an empty group, since the loop never sets it.
        /// </summary>
        private decimal _MaximumTotal;
        [GarroraReportOptions(true, false, "MAX(Total Actual)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal MaximumTotal
        {
            get
            {
                return this._MaximumTotal;
            }
        }
        private decimal _AverageTotal;
        [GarroraReportOptions(true, false, "AVERAGE(Total Actual)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal AverageTotal
        {
            get
            {
                return this._AverageTotal;
            }
        }


        /// <summary>
        /// Sum of the non-null CostsTotal values only.
        /// </summary>
        private decimal _TotalCost;
        [GarroraReportOptions(true, true, "Total (Actual Cost)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalCost
        {
            get
            {
                return this._TotalCost;
            }
        }
        private decimal _MaximumTotalCost;
        [GarroraReportOptions(true, false, "MAX(Total Actual Cost)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal MaximumTotalCost
        {
            get
            {
                return this._MaximumTotalCost;
            }
        }
        private decimal _AverageTotalCost;
        [GarroraReportOptions(true, false, "AVERAGE(Total Actual Cost)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal AverageTotalCost
        {
            get
            {
                return this._AverageTotalCost;
            }
        }

        /// <summary>
        /// Sum of MainQuoteTotal over every project.
        /// </summary>
        private decimal _TotalQuoted;
        [GarroraReportOptions(true, true, "Total (Quoted)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalQuoted
        {
            get
            {
                return this._TotalQuoted;
            }
        }
        private decimal _MaximumTotalQuoted;
        [GarroraReportOptions(true, false, "MAX(Total Quoted)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal MaximumTotalQuoted
        {
            get
            {
                return this._MaximumTotalQuoted;
            }
        }
        private decimal _AverageTotalQuoted;
        [GarroraReportOptions(true, false, "AVERAGE(Total Quoted)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal AverageTotalQuoted
        {
            get
            {
                return this._AverageTotalQuoted;
            }
        }

        /// <summary>
        /// Sum of MainQuoteTotalCost over every project.
        /// </summary>
        private decimal _TotalCostQuoted;
        [GarroraReportOptions(true, true, "Total Cost(Quoted)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalCostQuoted
        {
            get
            {
                return this._TotalCostQuoted;
            }
        }
        private decimal _MaximumTotalCostQuoted;
        [GarroraReportOptions(true, false, "MAX(Total Cost Quoted)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal MaximumTotalCostQuoted
        {
            get
            {
                return this._MaximumTotalCostQuoted;
            }
        }
        private decimal _AverageTotalCostQuoted;
        [GarroraReportOptions(true, false, "AVERAGE(Total Cost Quoted)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal AverageTotalCostQuoted
        {
            get
            {
                return this._AverageTotalCostQuoted;
            }
        }

        /// <summary>
        /// Sum of TotalEstimatedChargeStoredNativeCurrency over every project.
        /// </summary>
        private decimal _TotalEstimated;
        [GarroraReportOptions(true, true, "Total (Estimated)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalEstimated
        {
            get
            {
                return this._TotalEstimated;
            }
        }
        private decimal _MaximumTotalEstimated;
        [GarroraReportOptions(true, false, "MAX(Total Estimated)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal MaximumTotalEstimated
        {
            get
            {
                return this._MaximumTotalEstimated;
            }
        }
        private decimal _AverageTotalEstimated;
        [GarroraReportOptions(true, false, "AVERAGE(Total Estimated)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal AverageTotalEstimated
        {
            get
            {
                return this._AverageTotalEstimated;
            }
        }

        /// <summary>
        /// Sum of TotalEstimatedCostStoredNativeCurrency over every project.
        /// </summary>
        private decimal _TotalCostEstimated;
        [GarroraReportOptions(true, true, "Total Cost(Estimated)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalCostEstimated
        {
            get
            {
                return this._TotalCostEstimated;
            }
        }
        private decimal _MaximumTotalCostEstimated;
        [GarroraReportOptions(true, false, "MAX(Total Cost Estimated)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal MaximumTotalCostEstimated
        {
            get
            {
                return this._MaximumTotalCostEstimated;
            }
        }
        private decimal _AverageTotalCostEstimated;
        [GarroraReportOptions(true, false, "AVERAGE(Total Cost Estimated)", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal AverageTotalCostEstimated
        {
            get
            {
                return this._AverageTotalCostEstimated;
            }
        }

        /// <summary>
        /// Derived from the summed totals, so the nullable type never holds null here; e.g. Total
        /// 1000 and TotalCost 600 give 400.
        /// </summary>
        [GarroraReportOptions(true, true, "Actual Margin", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? ActualMargin
        {
            get
            {
                return this.Total - this.TotalCost;
            }
        }

        [GarroraReportOptions(true, true, "Estimated Margin", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? EstimatedMargin
        {
            get
            {
                // Computed on each read from the two estimated sums; e.g. TotalEstimated 800 and
                // TotalCostEstimated 500 give 300.
                return this.TotalEstimated - this.TotalCostEstimated;
            }
        }

        [GarroraReportOptions(true, true, "Quoted Margin", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? QuotedMargin
        {
            get
            {
                // Computed on each read from the quoted sums; e.g. TotalQuoted 1200 and
                // TotalCostQuoted 700 give 500.
                return this.TotalQuoted - this.TotalCostQuoted;
            }
        }

        /// <summary>
        /// Lowest actual margin as a fraction; it stays null when no project in the group has an
        /// ActualMarginPercent.
        /// </summary>
        private decimal? _MinimumActualMarginPC;
        [GarroraReportOptions(true, true, "MIN(Actual Margin %)", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal? MinimumActualMarginPC
        {
            get
            {
                return this._MinimumActualMarginPC;
            }
        }
        private decimal? _MaximumActualMarginPC;
        [GarroraReportOptions(true, true, "MAX(Actual Margin %)", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal? MaximumActualMarginPC
        {
            get
            {
                return this._MaximumActualMarginPC;
            }
        }
        /// <summary>
        /// Null only for an empty group; otherwise the sum of margin fractions divided by the full
        /// project count.
        /// </summary>
        private decimal? _AverageActualMarginPC;
        [GarroraReportOptions(true, true, "AVERAGE(Actual Margin %)", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal? AverageActualMarginPC
        {
            get
            {
                return this._AverageActualMarginPC;
            }
        }

        /// <summary>
        /// Lowest estimated margin as a fraction, null when no project has an
        /// EstimatedMarginPercent.
        /// </summary>
        private decimal? _MinimumEstimatedMarginPC;
        [GarroraReportOptions(true, true, "MIN(Estimated Margin %)", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal? MinimumEstimatedMarginPC
        {
            get
            {
                return this._MinimumEstimatedMarginPC;
            }
        }
        private decimal? _MaximumEstimatedMarginPC;
        [GarroraReportOptions(true, true, "MAX(Estimated Margin %)", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal? MaximumEstimatedMarginPC
        {
            get
            {
                return this._MaximumEstimatedMarginPC;
            }
        }
        /// <summary>
        /// Set by the constructor and read only through AverageQuotedMarginPC.
        /// </summary>
        private decimal? _AverageEstimatedMarginPC;
        /// <summary>
        /// Returns the estimated margin average, matching its caption rather than its name.
        /// </summary>
        [GarroraReportOptions(true, true, "AVERAGE(Estimated Margin %)", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal? AverageQuotedMarginPC
        {
            get
            {
                return this._AverageEstimatedMarginPC;
            }
        }

        /// <summary>
        /// Marked as a Sum summary so that adding Count over groups gives the overall record count.
        /// </summary>
        [GarroraReportOptions(true, true, "Count", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public int Count
        {
            get
            {
                // Read from the live list on each call, so unlike the stored totals it follows any
                // later change to that list.
                return this._Results.Count;
            }
        }

        public static List<ProjectSummaryReport> GetList(Garrora.Search.TSearchCriteriaGroup whereCriteria, List<string> groups)
        {
            // Passes a null delegate, so the search, grouping and build stages run with no status
            // messages.
            return ProjectSummaryReport.GetList(whereCriteria, groups, null);
        }



        /// <summary>
        /// progressDelegate may be null; each stage then runs without status messages.
        /// </summary>
        public static List<ProjectSummaryReport> GetList(Garrora.Search.TSearchCriteriaGroup whereCriteria, List<string> groups, ReportSuperObject.ProgressDelegate progressDelegate)
        {
            // A fresh search object is created on each call, and its GetList applies whereCriteria
            // to fetch the projects.
            TProjectSearch projectSearch = new TProjectSearch();

            if (progressDelegate != null)
                progressDelegate("Getting list of projects...");

            List<TProject> localProjects = projectSearch.GetList(whereCriteria);
            // The projects are copied into a TBase list because BreakupListsByGroups takes and
            // returns lists of TBase.
            List<TBase> baseProjects = new List<TBase>();
            foreach (TProject pi in localProjects)
                baseProjects.Add(pi);

            if (progressDelegate != null)
                progressDelegate("Grouping results...");

            // place into groups
            List<List<TBase>> groupedResults = ReportSuperObject.BreakupListsByGroups(baseProjects, groups);

            // Stage messages go out in a fixed order: fetching, grouping, building.
            if (progressDelegate != null)
                progressDelegate("Building report...");

            List<ProjectSummaryReport> returnList = new List<ProjectSummaryReport>();
            foreach (List<TBase> piList in groupedResults)
            {
                List<TProject> genReportList = new List<TProject>();
                foreach (TBase bItem in piList)
                {
                    // Each base item is cast back to TProject so that it can go into the
                    // project-typed list for the report.
                    genReportList.Add((TProject)bItem);
                }
                // Groups with no records are dropped, so every report returned has at least one
                // project and a non-null FirstObject.
                if (genReportList.Count > 0)
                    returnList.Add(new ProjectSummaryReport(genReportList, groups));
            }
            // The reports come back in the same order as the lists returned by
            // BreakupListsByGroups, less any empty ones.
            return returnList;
        }
    }
}
