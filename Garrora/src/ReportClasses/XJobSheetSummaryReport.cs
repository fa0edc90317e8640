/*
 * Builds one summary row per group of job sheets selected by search criteria. GetList fetches the
 * matching XJob records, passes them to the shared generic grouping routine, and wraps every group
 * that has jobs in an XJobSheetSummaryReport. The constructor walks its jobs once to fill the
 * private sums, maxima and averages; most money properties only read those fields, while Profit is
 * worked out on each read from Total and Cost. Each row keeps its GroupingResultList in a
 * classification container, so the group's classification values can be shown as extra properties.
 */
using System.Collections.Generic;
using Garrora.Search;
using Garrora.Data.X;

namespace Garrora.ReportClasses
{
	/// <summary>
	/// Summary row for one group of job sheets: sums, maxima and averages of stored native-currency
	/// totals and costs, worked out once in the constructor.
	/// </summary>
	public class XJobSheetSummaryReport : XReportSuperObject
	{
        #region Properties

		/// <summary>
		/// The constructor stores the caller's list as given. Count and FirstObject read it on
		/// every call, but the money fields are fixed when the row is built, so adding jobs later
		/// changes Count and leaves Total unchanged.
		/// </summary>
		private System.Collections.Generic.List<XJob> _Results;

        /// <summary>
        /// Lists properties that are available for grouping data on (classification and virtual properties). 
        /// </summary>
        public XReportSuperObjectClassificationGroupingContainer<XJob> ClassificationGroupProperties { get; protected set; }

        /// <summary>
        /// Returns the first object in the Results list or null if the list is empty.
        /// </summary>
        public XJob FirstObject
        {
            get
            {
                if (_Results.Count > 0)
                    return _Results[0];
                else
                    return null;
            }
        }

		#endregion

		#region Calculated Properties

        [XPropertyDependency("", new string[] { "TotalStoredNativeCurrency" })]
		[GarroraReportOptions(
                true, 
                true, 
                "Total", 
                GarroraReportOptions.eDisplayFormat.Money, 
                GarroraReportOptions.eSummaryType.Sum, 
                GarroraReportOptions.eUsage.ListsAndReports, 
                GarroraReportOptions.eAlignment.Default
            )]
        public decimal Total
		{
			get
			{
				return _Total;
			}
		}

        [XPropertyDependency("", new string[] { "TotalStoredCostNativeCurrency" })]
        [GarroraReportOptions(
                true,
                true,
                "Cost",
                GarroraReportOptions.eDisplayFormat.Money,
                GarroraReportOptions.eSummaryType.Sum,
                GarroraReportOptions.eUsage.ListsAndReports,
                GarroraReportOptions.eAlignment.Default
            )]
        public decimal Cost
		{
			get
			{
				return _Cost;
			}
		}

        [XPropertyDependency("", new string[] { "TotalStoredNativeCurrency", "TotalStoredCostNativeCurrency"  })]
        [GarroraReportOptions(
                true,
                true,
                "Profit",
                GarroraReportOptions.eDisplayFormat.Money,
                GarroraReportOptions.eSummaryType.Sum,
                GarroraReportOptions.eUsage.ListsAndReports,
                GarroraReportOptions.eAlignment.Default
            )]
        public decimal Profit
        {
            get
            {
                // Worked from the group sums, e.g. Total 500 and Cost 320 give Profit 180.
                return Total - Cost;
            }
        }

        /// <summary>
        /// The maximum and average columns use summary type None because adding per-group maxima or
        /// averages across groups would not give the overall maximum or average.
        /// </summary>
        [XPropertyDependency("", new string[] { "TotalStoredNativeCurrency" })]
        [GarroraReportOptions(
                true, 
                false, 
                "MAX(Total)", 
                GarroraReportOptions.eDisplayFormat.Money, 
                GarroraReportOptions.eSummaryType.None, 
                GarroraReportOptions.eUsage.ListsAndReports, 
                GarroraReportOptions.eAlignment.Default
            )]
        public decimal MaximumTotal
		{
			get
			{
				return _MaximumTotal;
			}
		}

        [XPropertyDependency("", new string[] { "TotalStoredNativeCurrency" })]
        [GarroraReportOptions(
                true, 
                false, 
                "AVERAGE(Total)", 
                GarroraReportOptions.eDisplayFormat.Money, 
                GarroraReportOptions.eSummaryType.None, 
                GarroraReportOptions.eUsage.ListsAndReports, 
                GarroraReportOptions.eAlignment.Default
            )]
        public decimal AverageTotal
		{
			get
			{
				// This is the group Total divided by the number of jobs, worked out in the
				// constructor; an empty group gives 0.
				return _AverageTotal;
			}
		}


        
        [XPropertyDependency("", new string[] { "TotalStoredCostNativeCurrency" })]
        [GarroraReportOptions(
                true, 
                false, 
                "MAX(Cost)", 
                GarroraReportOptions.eDisplayFormat.Money, 
                GarroraReportOptions.eSummaryType.None, 
                GarroraReportOptions.eUsage.ListsAndReports, 
                GarroraReportOptions.eAlignment.Default
            )]
        public decimal MaximumCost
        {
            get
            {
                return _MaximumCost;
            }
        }

        [XPropertyDependency("", new string[] { "TotalStoredCostNativeCurrency" })]
        [GarroraReportOptions(
                true,
                false,
                "AVERAGE(Cost)",
                GarroraReportOptions.eDisplayFormat.Money,
                GarroraReportOptions.eSummaryType.None,
                GarroraReportOptions.eUsage.ListsAndReports,
                GarroraReportOptions.eAlignment.Default
            )]
        public decimal AverageCost
        {
            get
            {
                return _AverageCost;
            }
        }


		[GarroraReportOptions(
                true, 
                true, 
                "Count", 
                GarroraReportOptions.eDisplayFormat.None, 
                GarroraReportOptions.eSummaryType.Sum, 
                GarroraReportOptions.eUsage.ListsAndReports, 
                GarroraReportOptions.eAlignment.Default
            )]
        public int Count
        {

            get
            {
                return _Results.Count;
            }
        }
		
		#endregion

        private decimal _Total;
        private decimal _Cost;
        private decimal _MaximumTotal;
        private decimal _AverageTotal;
        private decimal _MaximumCost;
        private decimal _AverageCost;

        

		#region Constructors

        /// <summary>
        /// This gives an empty row whose figures are all zero; its grouping container holds a null
        /// GroupingResultList.
        /// </summary>
        public XJobSheetSummaryReport() : this(new List<XJob>(), null) { }


		public XJobSheetSummaryReport(List<XJob> jobsheets, GroupingResultList<XJob> groupingResults)
		{
            ClassificationGroupProperties = new XReportSuperObjectClassificationGroupingContainer<XJob>(groupingResults);
			this._Results = jobsheets;

            // The sums and maxima start at zero, so an empty group reports zero for all of them.
            _Total = 0;
			_Cost = 0;
			_MaximumTotal = 0;
			_MaximumCost = 0;

			// The flags make the first job always set each maximum, so a group of all-negative
			// values does not report 0.
			bool rtt = false, rcc = false;
			_AverageTotal = 0;

			// A single pass adds to both sums and tracks both maxima. For example, totals of 40,
			// 70 and 25 give Total 135 and MaximumTotal 70, and later give AverageTotal 45.
			foreach (XJob job in jobsheets)
			{
				this._Total += job.TotalStoredNativeCurrency;
				this._Cost += job.TotalStoredCostNativeCurrency;
				// After the first job, a value replaces the maximum only when it is strictly
				// greater.
				if (!rtt || job.TotalStoredNativeCurrency > this._MaximumTotal)
				{
					this._MaximumTotal = job.TotalStoredNativeCurrency;
					rtt = true;
				}
				if (!rcc || job.TotalStoredCostNativeCurrency > this._MaximumCost)
				{
					this._MaximumCost = job.TotalStoredCostNativeCurrency;
					rcc = true;
				}
			}

            // An empty group reports zero for both averages, which avoids dividing by zero.
            if (jobsheets.Count == 0)
            {
                _AverageTotal = 0;
                _AverageCost = 0;
                return;
            }
            // Decimal division with no rounding here, e.g. a Total of 100 over 3 jobs gives
            // 33.333…
            this._AverageTotal = this._Total / jobsheets.Count;
            this._AverageCost = this._Cost / jobsheets.Count;
		}


		#endregion



        /// <summary>
        /// groups are applied in list order, one grouping level each. groupingResults hands the
        /// caller every group the split produced, including any empty group that gets no report
        /// row.
        /// </summary>
        public static List<XJobSheetSummaryReport> GetList(TSearchCriteriaGroup whereCriteria, List<XReportGroupingSpecBase> groups,  ReportSuperObject.ProgressDelegate progressDelegate, List<string> selectedProperties,

            out List<GroupingResultList<XJob>> groupingResults)
        {
            TJobSearch jobSearch = new TJobSearch();
		

            // The progress delegate is optional. When it is given, it receives status messages in
            // the order fetch, group, build.
            if( progressDelegate != null )
                progressDelegate("Getting list of job sheets...");


            // This fetched list is the only input to grouping. Its order sets the first-seen order
            // of the groups, and so the order of the returned rows.
            List<XJob> list = new XJob().GetList<XJob>(selectedProperties, whereCriteria, "", null);




            if( progressDelegate != null )
			    progressDelegate("Grouping results...");

        	// Job sheet reports always use Combine mode, so each job falls in exactly one group
        	// per classification level.
        	groupingResults = XGenericSummaryReport<XJob>.BreakupListsByGroups(list, groups, eMultipleClassificationGroupingMode.Combine);

            if( progressDelegate != null )
			    progressDelegate("Building report...");

			List<XJobSheetSummaryReport> returnResults = new List<XJobSheetSummaryReport>();
			foreach (GroupingResultList<XJob> listGroup in groupingResults)
			{
                // Each row gets its own copy of the group's items, separate from the group's Items
                // list that its container still refers to.
                List<XJob> jobs = new List<XJob>();
                // Throws InvalidCastException if a group holds an item that is not an XJob.
                foreach (XBase xb in listGroup.Items)
                    jobs.Add((XJob)xb);
				// Only groups that hold jobs become rows. With no grouping specs and no matching
				// jobs, the result is an empty list.
				if (jobs.Count > 0)
				{
                    returnResults.Add(new XJobSheetSummaryReport(jobs, listGroup));
				}
			}
			return returnResults;
			
		}
    }
}
