/*
 * Summarises job sheets for reporting: GetList runs one job search with the given criteria, splits
 * the results into groups by the named fields through ReportSuperObject.BreakupListsByGroups, and
 * builds one summary per non-empty group. Each constructor walks its jobs once to fix the total,
 * cost, maxima and averages from their stored native-currency totals, so those properties only
 * return cached values, while Profit and Count are worked out on each read. The
 * GarroraReportOptions attributes give each figure a caption, money format and summary type. When
 * a progress delegate is supplied it receives three status messages in order.
 */
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Search;
using System.Linq;
using Garrora.Interfaces;
using Core;

namespace Garrora.ReportClasses
{
    public class JobSheetSummaryReport : ReportSuperObject, IPrintReportSuperObject
    {
        /// <summary>
        /// The group's jobs as handed to the constructor; the list reference is kept, so Jobs,
        /// Count and FirstObject follow later changes to that list while the cached totals do not.
        /// </summary>
        private List<TJob> _Results;
        private decimal _Total;
        private decimal _Cost;
        private decimal _MaximumTotal;
        private decimal _AverageTotal;
        private decimal _MaximumCost;
        private decimal _AverageCost;


        public List<TJob> Jobs
        { get { return _Results; } }

        public List<TBase> BaseObjects
        {
            get
            {
                // ConvertAll builds a new List<TBase> on every read, so callers get a fresh list
                // rather than the stored one.
                return _Results.ConvertAll<TBase>(ReportSuperObject.ObjectToBase);
            }
        }

        public TClassificationContainer ClassificationContainer
        {
            get
            {
                // Only the first job is consulted, so an empty group yields null and a non-empty
                // one returns that job's container.
                if (FirstObject != null && FirstObject is TBase)
                {
                    return ((IHasClassifications)FirstObject).ClassificationContainer;
                }
                return null;
            }
        }

        public TJob FirstObject
        {
            get
            {
                // Returns null for an empty group instead of letting the indexer throw.
                if (_Results.Count == 0) { return null; }
                return _Results[0];
            }
        }

        /*Summary Totals*/
        [GarroraReportOptions(true, true, "Total", GarroraReportOptions.eDisplayFormat.Money,
        GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal Total
        { get { return _Total; } }

        [GarroraReportOptions(true, true, "Cost", GarroraReportOptions.eDisplayFormat.Money,
        GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal Cost
        { get { return _Cost; } }

        /// <summary>
        /// Derived on each read from the cached figures; for example Total 500 and Cost 320 give a
        /// Profit of 180.
        /// </summary>
        [GarroraReportOptions(true, true, "Profit", GarroraReportOptions.eDisplayFormat.Money,
        GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal Profit
        { get { return (this.Total - this.Cost); } }

        /// <summary>
        /// The maximum and average figures carry eSummaryType.None and false as their second flag,
        /// unlike Total, Cost, Profit and Count.
        /// </summary>
        [GarroraReportOptions(true, false, "MAX(Total)", GarroraReportOptions.eDisplayFormat.Money,
        GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal MaximumTotal
        { get { return _MaximumTotal; } }
        [GarroraReportOptions(true, false, "AVERAGE(Total)", GarroraReportOptions.eDisplayFormat.Money,
        GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal AverageTotal
        { get { return _AverageTotal; } }

        [GarroraReportOptions(true, false, "MAX(Cost)", GarroraReportOptions.eDisplayFormat.Money,
        GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal MaximumCost
        { get { return _MaximumCost; } }
        [GarroraReportOptions(true, false, "AVERAGE(Cost)", GarroraReportOptions.eDisplayFormat.Money,
        GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal AverageCost
        { get { return _AverageCost; } }

        /// <summary>
        /// Read live from the list, whereas every decimal figure in this class is fixed when the
        /// constructor runs.
        /// </summary>
        [GarroraReportOptions(true, true, "Count", GarroraReportOptions.eDisplayFormat.None,
        GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public int Count { get { return _Results.Count; } }


        //gets called repeatedly for each group within list
        public JobSheetSummaryReport(List<TJob> jobsheets, List<string> groupFields)
        {
            // The list is kept by reference and must not be null, since both the loop below and
            // Count use it.
            _Results = jobsheets;

            // _GroupFields is inherited from ReportSuperObject; each summary built by GetList
            // receives the same list.
            this._GroupFields = groupFields;

            _Total = 0.0M;
            _Cost = 0.0M;
            _MaximumTotal = 0.0M;
            _MaximumCost = 0.0M;
            // The set flags let the first job seed each maximum, so a group whose totals are -5
            // and -2 reports -2 rather than the starting 0.
            bool maxtotalset = false;
            // maxcountset guards the cost maximum, not a count.
            bool maxcountset = false;

            _AverageTotal = 0.0M;

            //caluclate the summary totals
            foreach (TJob p in jobsheets)
            {
                // Both running sums use the stored native-currency figures of each job.
                _Total = _Total + p.TotalStoredNativeCurrency;
                _Cost = _Cost + p.TotalStoredCostNativeCurrency;

                if (!maxtotalset || p.TotalStoredNativeCurrency > _MaximumTotal)
                {
                    _MaximumTotal = p.TotalStoredNativeCurrency;
                    maxtotalset = true;
                }

                if (!maxcountset || p.TotalStoredCostNativeCurrency > _MaximumCost)
                {
                    _MaximumCost = p.TotalStoredCostNativeCurrency;
                    maxcountset = true;
                }
            }

            // An empty list keeps both averages at zero instead of dividing by zero; with totals
            // 100, 200 and 600 the loop gives Total 900, MaximumTotal 600 and AverageTotal 300.
            if (jobsheets.Count == 0)
            {
                _AverageTotal = 0.0M;
                _AverageCost = 0.0M;
            }
            else
            {
                // Plain decimal division; no rounding is applied here.
                _AverageTotal = this._Total / jobsheets.Count;
                _AverageCost = this._Cost / jobsheets.Count;
            }
        }


        //static methods that get lists of job sheet summaries
        public static List<JobSheetSummaryReport> GetList(TSearchCriteriaGroup whereCriteria,
                                       List<string> groups)
        {
            // Same as the three-argument overload, with no progress messages.
            return GetList(whereCriteria, groups, (ProgressDelegate)null);
        }

        public static List<JobSheetSummaryReport> GetList(TSearchCriteriaGroup whereCriteria,
                                       List<string> groups, ProgressDelegate progressDelegate)
        {
            Garrora.Search.TJobSearch search = new Garrora.Search.TJobSearch();

            if (progressDelegate != null) { progressDelegate.Invoke("Getting list of job sheets..."); }
            // The search runs once; grouping and summarising below work on this in-memory list.
            List<TJob> listJobsheets = search.GetList(whereCriteria);

            // The grouping helper is given TBase items, so each job is copied into a base-typed
            // list; the casts back to TJob below rely on every item having come from this search.
            List<TBase> listBase = new List<TBase>();

            foreach (TJob j in listJobsheets)
                listBase.Add(j);

            // Each inner list returned by the grouping helper becomes one summary, in the order
            // the helper returns them.
            if (progressDelegate != null) { progressDelegate.Invoke("Grouping results..."); }
            //Now break out the list into groups
            List<List<TBase>> outgroups = ReportSuperObject.BreakupListsByGroups(listBase, groups);

            if (progressDelegate != null) { progressDelegate.Invoke("Building report..."); }

            List<JobSheetSummaryReport> ret = new List<JobSheetSummaryReport>();

            foreach (List<TBase> subList in outgroups)
            {
                List<TJob> madeList = new List<TJob>();

                foreach (TBase b in subList)
                {
                    madeList.Add((TJob)b);
                }

                // Empty groups produce no summary, so the result never holds a zero-count entry.
                if (madeList.Count > 0)
                {
                    ret.Add(new JobSheetSummaryReport(madeList, groups));
                }

            }

            return ret;
        }

    }

}
