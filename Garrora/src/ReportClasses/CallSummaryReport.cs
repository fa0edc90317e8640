/*
 * Builds call summary report rows. GetList runs a TCallSearch with the given criteria, splits the
 * calls into groups through BreakupListsByGroups, and wraps each non-empty group in a
 * CallSummaryReport that keeps the calls and the group field names. An optional progress delegate
 * gets a message before each of the three stages. Of the summary figures, only Count reflects the
 * data; AverageTotal, MaximumTotal and Total always return 0.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Garrora.Search;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.ReportClasses
{
	public class CallSummaryReport : ReportSuperObject, IPrintReportSuperObject
	{
		/// <summary>
		/// Holds the calls of one group as passed to the constructor. Every accessor reads this
		/// list directly, so it must not be null.
		/// </summary>
		private List<TCall> _Results;

		#region Public Accessors

		public List<TCall> Calls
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
				return _Results.ConvertAll<TBase>(new Converter<TCall, TBase>(ReportSuperObject.ObjectToBase)); ;
			}
		}

		public TClassificationContainer ClassificationContainer
		{
			get
			{
				// Returns null when the group is empty or when the first call does not implement
				// IHasClassifications. Only the first call's container is returned.
				if (FirstObject != null && FirstObject is IHasClassifications)
				{
					return ((IHasClassifications)FirstObject).ClassificationContainer;
				}
				return null;
			}
		}

		public TCall FirstObject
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

		[GarroraReportOptions(false, false)]
		public decimal AverageTotal
		{
			get
			{
				return 0;
			}
		}

		[GarroraReportOptions(false, false)]
		public decimal MaximumTotal
		{
			get
			{
				return 0;
			}
		}

		[GarroraReportOptions(false, false)]
		public decimal Total
		{
			get
			{
				return 0;
			}
		}

		[GarroraReportOptions(true, true, "Count", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public int Count
		{
			get
			{
				return _Results.Count;
			}
		}

		#endregion

		#region Public Constructors

		public CallSummaryReport(List<TCall> calls, List<string> groupFields)
		{
			_Results = calls;
			_GroupFields = groupFields;
		}

		#endregion

		#region Public Retrieval/Static Methods

		public static List<CallSummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups)
		{
			return GetList(whereCriteria, groups, (ProgressDelegate)null);
		}

		public static List<CallSummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<string> groups, ProgressDelegate progressDelegate)
		{
			TCallSearch s = new TCallSearch();
			if (progressDelegate != null)
				progressDelegate("Getting list of calls...");
			List<TCall> jss = s.GetList(whereCriteria);
			List<TBase> bases = new List<TBase>();

            foreach (TCall j in jss)
            {
                bases.Add(j);
            }

			if (progressDelegate != null)
				progressDelegate("Grouping results...");
			List<List<TBase>> results = BreakupListsByGroups(bases, groups);
			if (progressDelegate != null)
				progressDelegate("Building report...");
			List<CallSummaryReport> reportlist = new List<CallSummaryReport>();
			foreach (List<TBase> list in results)
			{
				List<TCall> js = new List<TCall>();
				foreach (TBase j in list)
				{
					// Every grouped item came from the call search above, so the cast back to
					// TCall holds.
					js.Add((TCall)j);
				}
				// Groups left empty produce no report row.
				if (js.Count > 0)
					reportlist.Add(new CallSummaryReport(js, groups));
			}
			return reportlist;
		}

        #endregion

    }

}
