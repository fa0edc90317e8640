/*
 * Runs a company search, splits the companies found into groups by the given field names, and
 * wraps each non-empty group in a CompanySummaryReport that exposes the group's companies, a count
 * and the first company's classification container. GetList drives the flow: it widens the search
 * result to TBase so the inherited BreakupListsByGroups helper can split it, then casts each group
 * back to TCompany. Every report in the returned list shares the same group-field list passed in.
 */
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.Search;
using System;
using System.Collections.Generic;

namespace Garrora.ReportClasses
{
    public class CompanySummaryReport : ReportSuperObject, IPrintReportSuperObject
    {
        #region Private Members

        /// <summary>
        /// The companies of this group, held as the very list given to the constructor; Companies
        /// hands out this same instance.
        /// </summary>
        private List<TCompany> _Results;
        #endregion

        #region Public Properties
        public List<TCompany> Companies
        {
            get { return (_Results); }
        }
        public List<TBase> BaseObjects
        {
            // ConvertAll builds a new list on every call by passing each company through the
            // inherited ObjectToBase, so adding to or removing from the result leaves _Results
            // unchanged.
            get { return (_Results.ConvertAll<TBase>(ObjectToBase)); }
        }

        public TClassificationContainer ClassificationContainer
        {
            // Only the first company is consulted; an empty group gives null.
            get
            {
                if (FirstObject != null)
                { if (FirstObject != null) return (FirstObject.ClassificationContainer); }
                return (null);
            }
        }

        public TCompany FirstObject
        {
            // Null for an empty group, otherwise the first company in the order the grouping
            // produced.
            get { return (_Results.Count>0?_Results[0]:null); }

        }

        /// <summary>
        /// Tagged with the caption "Count", no display format and a Sum summary type for lists and
        /// reports.
        /// </summary>
        [GarroraReportOptions(true, true, "Count", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public int Count
        {
            get { return (_Results.Count); }
        }

        public decimal Total
        {
            get
            {
                return (0);
                
            }
        }

        public decimal AverageTotal
        {
            get
            {
                return (0);

            }
        }

        public decimal MaximumTotal
        {
            get
            {
                return (0);

            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Stores both lists by reference and computes nothing, so Count and FirstObject follow any
        /// later change to the list.
        /// </summary>
        public CompanySummaryReport(List<TCompany> companies, List<string> groupFields)
        {
            _Results = companies;
            _GroupFields = groupFields;
        }
        #endregion

        /// <summary>
        /// Same as the three-argument overload with no progress callback.
        /// </summary>
        public static List<CompanySummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups)
        {
            return (GetList(whereCriteria, groups,null));
        }
        public static List<CompanySummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups,ProgressDelegate progressDelegate)
        {
            TCompanySearch search = new TCompanySearch();
            List<CompanySummaryReport> lsReturn;
            List<string> myGroups=new List<string>();
            // Each stage reports progress only when a callback was supplied.
            if (progressDelegate != null) progressDelegate("Getting list of companies...");
            List<TCompany> unsorted = search.GetList(whereCriteria);
            List<TBase> basedObjects = new List<TBase>();
            // The copy is needed because a List<TCompany> cannot be passed where a List<TBase> is
            // expected, as List<T> is not covariant.
            foreach (TCompany o in unsorted)
            { basedObjects.Add(o); }
            if (progressDelegate != null) progressDelegate("Grouping results...");
            List <List<TBase>> groupedResults = BreakupListsByGroups(basedObjects, groups);
            if (progressDelegate != null) progressDelegate("Building report...");
            lsReturn = new List<CompanySummaryReport>();
            foreach (List<TBase> g in groupedResults)
            {
                List<TCompany> newG = new List<TCompany>();
                foreach (TBase o in g)
                {
                    newG.Add((TCompany)o);
                }
                // Empty groups are dropped, so every report returned holds at least one item.
                if (newG.Count > 0)
                {
                    lsReturn.Add(new CompanySummaryReport(newG, groups));
                }
            }
            return (lsReturn);           
       }
    }
}
