/*
 * Builds quote summary report rows. GetList fetches quotes with TQuoteSearch, groups them through
 * BreakupListsByGroups, and creates one QuoteSummaryReport per non-empty group. The constructor
 * works out the group's sum, maximum and average of TotalStored in one pass. The accessors only
 * return those stored figures, so they do not follow later changes to the quote list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Garrora.Search;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.ReportClasses
{
	public class QuoteSummaryReport : ReportSuperObject, IPrintReportSuperObject
	{
		/// <summary>
		/// Holds the quotes of this group as passed in. Count and FirstObject read this list
		/// directly.
		/// </summary>
		private List<TQuote> _Results;
		private decimal _Total;
		private decimal _MaximumTotal;
		private decimal _AverageTotal;

		#region Public Accessors

		public List<TQuote> Quotes
		{
			get
			{
				return _Results;
			}
		}

		public List<TBase> BaseObjects
		{
			get
			{
				return _Results.ConvertAll<TBase>(new Converter<TQuote, TBase>(ReportSuperObject.ObjectToBase)); ;
			}
		}

		public TClassificationContainer ClassificationContainer
		{
			get
			{
				// Returns null for an empty group or when the first quote does not implement
				// IHasClassifications.
				if (FirstObject != null && FirstObject is IHasClassifications)
					return ((IHasClassifications)FirstObject).ClassificationContainer;
				return null;
			}
		}

		public TQuote FirstObject
		{
			get
			{
				if (_Results.Count == 0)
				{
					return null;
				}
				else
				{
					return _Results[0];
				}
			}
		}

		[GarroraReportOptions(true, true, "Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal Total
		{
			get
			{
				return _Total;
			}
		}

		[GarroraReportOptions(true, false, "MAX(Total)")]
		public decimal MaximumTotal
		{
			get
			{
				return _MaximumTotal;
			}
		}

		[GarroraReportOptions(true, false, "AVERAGE(Total)")]
		public decimal AverageTotal
		{
			get
			{
				return _AverageTotal;
			}
		}

		[GarroraReportOptions(true, true)]
		public int Count
		{
			get
			{
				return _Results.Count;
			}
		}

		#endregion

		#region Public Constructors

		public QuoteSummaryReport(List<TQuote> quotes, List<string> groupFields)
		{
			_Results = quotes;
			_GroupFields = groupFields;
			_Total = 0;
			 _MaximumTotal = 0;
			// first stays false until the first quote sets the maximum. A group of only negative
			// totals, say -5 and -2, therefore gives -2 rather than the starting 0.
			bool first = false;
			 _AverageTotal = 0;

            foreach (TQuote j in quotes)
            {
                _Total += j.TotalStored;
                if (!first || j.TotalStored > _MaximumTotal)
                {
                    _MaximumTotal = j.TotalStored;
                    first = true;
                }
            }

            // The empty case avoids a division by zero. For totals 10, 20 and 30, the average is
            // 60 / 3 = 20.
            if (quotes.Count == 0)
            {
                _AverageTotal = 0;
            }
            else
            {
                _AverageTotal = _Total / quotes.Count;
            }
        }

        #endregion

        #region Public Retrieval/Static Methods

        public static List<QuoteSummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups)
		{
			return GetList(whereCriteria, groups, (ProgressDelegate)null);
		}

		public static List<QuoteSummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups, ProgressDelegate progressDelegate)
		{
			TQuoteSearch s = new TQuoteSearch();
			if (progressDelegate != null)
				progressDelegate("Getting list of quotes...");
			List<TQuote> jss = s.GetList(whereCriteria);
			List<TBase> bases = new List<TBase>();

            foreach (TQuote j in jss)
            {
                bases.Add(j);
            }

			if (progressDelegate != null)
				progressDelegate("Grouping results...");
			List<List<TBase>> results = BreakupListsByGroups(bases, groups);
			if (progressDelegate != null)
				progressDelegate("Building report...");
			List<QuoteSummaryReport> reportlist = new List<QuoteSummaryReport>();
			foreach (List<TBase> list in results)
			{
				List<TQuote> js = new List<TQuote>();
				foreach (TBase j in list)
				{
					// Each grouped item came from the quote search above, so the cast back to
					// TQuote holds.
					js.Add((TQuote)j);
				}
				// Empty groups produce no report row.
				if (js.Count > 0)
					reportlist.Add(new QuoteSummaryReport(js, groups));
			}
			return reportlist;
		}

		#endregion

	}

}
