/*
 * Runs a credit search, groups the credits by the given fields and wraps each non-empty group in a
 * CreditSummaryReport that holds the group's sum, largest and average
 * TotalNettStoredNativeCurrency plus a count. The constructor computes the three money figures
 * once, in a single pass over the list, so later changes to the list do not reach Total,
 * MaximumTotal or AverageTotal, while Count and FirstObject still follow them. GetList widens the
 * search result to TBase for the inherited BreakupListsByGroups helper and casts each group back
 * to TCredit before building its report.
 */
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.ReportClasses
{
    public class CreditSummaryReport : ReportSuperObject, IPrintReportSuperObject
    {
        #region Private Members

        /// <summary>
        /// The credits of this group, the same list instance the constructor received.
        /// </summary>
        private List<TCredit> _Results;
        
        /// <summary>
        /// Cached aggregates, set only in the constructor and returned as they stand by the
        /// matching properties.
        /// </summary>
        private decimal _Total;
        private decimal _MaximumTotal;
        private decimal _AverageTotal;
        #endregion

        #region Public Properties
        public List<TCredit> Credits
        {
            get { return (_Results); }
        }
        public List<TBase> BaseObjects
        {
            // A new list is built on each call, so changes to it leave _Results unchanged.
            get { return (_Results.ConvertAll<TBase>(ObjectToBase)); }
        }

        public TClassificationContainer ClassificationContainer
        {
            get
            {
                // Taken from the first credit only; null when the group is empty.
                if (FirstObject != null)
                { if (FirstObject != null) return (FirstObject.ClassificationContainer); }
                return (null);
            }
        }

        public TCredit FirstObject
        {
            get { return (_Results.Count>0?_Results[0]:null); }

        }

        /// <summary>
        /// Tagged with a Sum summary type; MaximumTotal and AverageTotal below use None, as adding
        /// up per-group maxima or averages would not give an overall maximum or average.
        /// </summary>
        [GarroraReportOptions(true, true, "Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal Total
        {
            get
            {
                return (_Total);
            }
        }

        [GarroraReportOptions(true, false, "MAX(Total)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal MaximumTotal
        {
            get
            {
                return (_MaximumTotal);
            }
        }

        [GarroraReportOptions(true, false, "AVERAGE(Total)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal AverageTotal
        {
            get 
            {
                return (_AverageTotal);
            }
        }

        [GarroraReportOptions(true, true, "Count", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public int Count
        {
            get { return (_Results.Count); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Stores both lists by reference, then walks the credits once to fill the cached
        /// aggregates.
        /// </summary>
        public CreditSummaryReport(List<TCredit> credits, List<string> groupFields)
        {
            _Results = credits;
            _GroupFields = groupFields;
            _Total = 0;
            _MaximumTotal = 0;
            // The flag seeds the maximum from the first credit instead of 0, so with totals -5 and
            // -2 the maximum is -2, not 0.
            bool bFirstTime = false;
            _AverageTotal = 0;
            foreach (TCredit c in credits)
            {
                // Decimal addition throws OverflowException if the running sum leaves the decimal
                // range.
                _Total += c.TotalNettStoredNativeCurrency;
                if (!bFirstTime)
                {
                    _MaximumTotal = c.TotalNettStoredNativeCurrency;
                    bFirstTime = true;
                }
                else
                {
                    if (c.TotalNettStoredNativeCurrency > _MaximumTotal)
                    {
                        _MaximumTotal = c.TotalNettStoredNativeCurrency;
                    }
                }
            }
            // An empty list would otherwise divide by zero; GetList never passes one, but a direct
            // caller of this public constructor can.
            if (credits.Count == 0)
            {
                _AverageTotal = 0;
            }
            else
            {
                // Plain decimal division with no rounding: totals 10, 20 and 40 give 70 / 3 =
                // 23.333….
                _AverageTotal = _Total / credits.Count;
            }

        }
        #endregion
        /// <summary>
        /// Same as the three-argument overload with no progress callback; the cast picks that
        /// overload explicitly.
        /// </summary>
        public static List<CreditSummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups)
        {
            return (GetList(whereCriteria, groups,(ProgressDelegate)null));
        }
        public static List<CreditSummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups,ProgressDelegate progressDelegate)
        {
            TCreditSearch search = new TCreditSearch();
            List<CreditSummaryReport> lsReturn;
            List<string> myGroups=new List<string>();
            // Progress is reported only when a callback was supplied.
            if (progressDelegate != null) progressDelegate("Getting list of job sheets...");
            List<TCredit> unsorted = search.GetList(whereCriteria);
            List<TBase> basedObjects = new List<TBase>();
            // The copy is needed because List<TCredit> cannot be passed as List<TBase>; List<T> is
            // not covariant.
            foreach (TCredit o in unsorted)
            { basedObjects.Add(o); }
            if (progressDelegate != null) progressDelegate("Grouping results...");
            List <List<TBase>> groupedResults = BreakupListsByGroups(basedObjects, groups);
            if (progressDelegate != null) progressDelegate("Building report...");
            lsReturn = new List<CreditSummaryReport>();
            foreach (List<TBase> g in groupedResults)
            {
                List<TCredit> newG = new List<TCredit>();
                foreach (TBase o in g)
                {
                    newG.Add((TCredit)o);
                }
                // Empty groups are skipped, so each report returned has at least one credit and a
                // meaningful maximum.
                if (newG.Count > 0)
                {
                    lsReturn.Add(new CreditSummaryReport(newG, groups));
                }
            }
            return (lsReturn);           
       }
    }
}
