/*
 * Builds sales enquiry summary rows from incident items. GetList fetches them with
 * TSalesIncidentItemSearch, groups them through BreakupListsByGroups, and creates one report per
 * non-empty group. The constructor computes the sum, maximum and average of both quote value and
 * invoice value in a single pass and keeps them in fields. Total, MaximumTotal and AverageTotal
 * carry no report options attribute and return the quote-value figures.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Garrora.Search;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.ReportClasses
{
	public class SalesEnquirySummaryReport : ReportSuperObject, IPrintReportSuperObject
	{
		/// <summary>
		/// Holds the incident items of one group. All figures are computed from this list once, at
		/// construction.
		/// </summary>
		private List<TIncidentItem> _Results;
		private decimal _QuoteTotal;
		private decimal _InvoiceTotal;
		private decimal _MaximumQuoteTotal;
		private decimal _AverageQuoteTotal;
		private decimal _MaximumInvoiceTotal;
		private decimal _AverageInvoiceTotal;

		#region Public Accessors

		public List<TIncidentItem> IncidentItems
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
				return _Results.ConvertAll<TBase>(new Converter<TIncidentItem, TBase>(ReportSuperObject.ObjectToBase)); ;
			}
		}

		public TClassificationContainer ClassificationContainer
		{
			get
			{
				// Returns null only for an empty group. Otherwise the first item is cast to
				// IHasClassifications and its container returned.
				if (FirstObject != null) return ((IHasClassifications)FirstObject).ClassificationContainer;
				return null;
			}
		}

		public TIncidentItem FirstObject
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

		[GarroraReportOptions(true, true, "Quote Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal QuoteTotal
		{
			get
			{
				return _QuoteTotal;
			}
		}


		[GarroraReportOptions(true, true, "Invoice Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal InvoiceTotal
		{
			get
			{
				return _InvoiceTotal;
			}
		}

		[GarroraReportOptions(true, false, "MAX(Quote Total)")]
		public decimal MaximumQuoteTotal
		{
			get
			{
				return _MaximumQuoteTotal;
			}
		}

		[GarroraReportOptions(true, false, "AVERAGE(Quote Total)")]
		public decimal AverageQuoteTotal
		{
			get
			{
				return _AverageQuoteTotal;
			}
		}
		
		
		[GarroraReportOptions(true, false, "MAX(Invoice Total)")]
		public decimal MaximumInvoiceTotal
		{
			get
			{
				return _MaximumInvoiceTotal;
			}
		}

		[GarroraReportOptions(true, false, "AVERAGE(Invoice Total)")]
		public decimal AverageInvoiceTotal
		{
			get
			{
				return _AverageInvoiceTotal;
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

		/// <summary>
		/// Returns the quote sum. Invoice figures are reachable only through the Invoice
		/// properties.
		/// </summary>
		public decimal Total
		{
			get
			{
				return _QuoteTotal;
			}
		}

		public decimal MaximumTotal
		{
			get
			{
				return _MaximumQuoteTotal;
			}
		}

		public decimal AverageTotal
		{
			get
			{
				return _AverageQuoteTotal;
			}
		}

		#endregion

		#region Public Constructors

		public SalesEnquirySummaryReport(List<TIncidentItem> incidents, List<string> groupFields)
		{
			_Results = incidents;
			_GroupFields = groupFields;
			_QuoteTotal = 0;
			_InvoiceTotal = 0;
			_MaximumQuoteTotal = 0;
			_MaximumInvoiceTotal = 0;
			// Separate first-item flags let each maximum start from the first item's own value.
			// Quote values of -4 and -1 give a maximum of -1, while the invoice maximum is tracked
			// independently.
			bool firstq = false;
			bool firsti = false;
			_AverageQuoteTotal = 0;
			_AverageInvoiceTotal = 0;

			foreach (TIncidentItem i in incidents)
			{
				_QuoteTotal += i.TotalQuoteValue;
				_InvoiceTotal += i.TotalInvoiceValue;

				if (!firstq || i.TotalQuoteValue > _MaximumQuoteTotal)
				{
					_MaximumQuoteTotal = i.TotalQuoteValue;
					firstq = true;
				}
				if (!firsti || i.TotalInvoiceValue > _MaximumInvoiceTotal)
				{
					_MaximumInvoiceTotal = i.TotalInvoiceValue;
					firsti = true;
				}

			}


			// Both averages divide by the item count. Quote values 100 and 50 over 2 items give
			// 75. An empty group keeps both averages at 0 instead of dividing by zero.
			if (incidents.Count == 0)
			{
				_AverageQuoteTotal = 0;
				_AverageInvoiceTotal = 0;
			}
			else
			{
				_AverageQuoteTotal = _QuoteTotal / incidents.Count;
				_AverageInvoiceTotal = _InvoiceTotal / incidents.Count;
			}
		}

		#endregion

		#region Public Retrieval/Static Methods

		public static List<SalesEnquirySummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups)
		{
			return GetList(whereCriteria, groups, (ProgressDelegate)null);
		}

		public static List<SalesEnquirySummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups, ProgressDelegate progressDelegate)
		{
			TSalesIncidentItemSearch s = new TSalesIncidentItemSearch();
			if (progressDelegate != null)
				progressDelegate("Getting list of job sheets...");
			List<TIncidentItem> jss = s.GetList(whereCriteria);
			List<TBase> bases = new List<TBase>();

			foreach (TIncidentItem j in jss)
			{
				bases.Add(j);
			}

			if (progressDelegate != null)
				progressDelegate("Grouping results...");
			List<List<TBase>> results = BreakupListsByGroups(bases, groups);
			if (progressDelegate != null)
				progressDelegate("Building report...");
			List<SalesEnquirySummaryReport> reportlist = new List<SalesEnquirySummaryReport>();
			foreach (List<TBase> list in results)
			{
				List<TIncidentItem> js = new List<TIncidentItem>();
				foreach (TBase j in list)
				{
					// Items in every group come from the search above, so the cast back to
					// TIncidentItem holds.
					js.Add((TIncidentItem)j);
				}
				// Groups left empty produce no report row.
				if (js.Count > 0)
					reportlist.Add(new SalesEnquirySummaryReport(js, groups));
			}
			return reportlist;
		}

        #endregion

    }

}
