/*
 * Holds a list of IPrintReportSuperObject items plus a report type and a title, so printing code
 * can take one object whatever summary reports it carries. Each typed constructor copies a list of
 * one summary class into a fresh interface-typed list. The interface-list constructor keeps the
 * caller's list itself, so later changes to that list show through SuperObject.
 * GroupedGridReportWrapper relies on the parameterless constructor to create the list it appends
 * to.
 */
using System.Collections.Generic;
using Garrora.Interfaces;
using Garrora.Data;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// Wrapper for IPrintReportSuperObject classes so only one is required for report printing functions
    /// </summary>
    public class ReportWrapper : ReportSuperObject
    {
        /// <summary>
        /// Exposed through SuperObject by reference, so callers add to it directly, as
        /// GroupedGridReportWrapper does.
        /// </summary>
        private List<IPrintReportSuperObject> superObjects;
        private eReportType _reportType;

        /// <summary>
        /// GroupedGridReportWrapper sets GridViewPrint; a wrapper built any other way keeps
        /// SimpleList, the default first member, unless ReportType is assigned.
        /// </summary>
        public enum eReportType
        {
            SimpleList,
            GroupedList,
            GridViewPrint
        }

        /// <summary>
        /// No constructor here sets it, so it is null until assigned.
        /// </summary>
        public string Title { get; set; }

        public eReportType ReportType
        {
            get { return _reportType; }
            set { _reportType = value; }
        }

        /// <summary>
        /// nothing passed so report just expects to get data from reportingcentre class
        /// </summary>
        public ReportWrapper()
        {
            // A derived constructor that names no base constructor runs this one first, which is
            // why SuperObject is non-null inside GroupedGridReportWrapper's constructor.
            superObjects = new List<IPrintReportSuperObject>();
        }


        public List<IPrintReportSuperObject> SuperObject
        {
            get { return superObjects; }
        }

        /// <summary>
        /// uses the interface that everything implements to avoid have tons of classthings
        /// </summary>
        /// <param name="sObjects"></param>
        public ReportWrapper(List<IPrintReportSuperObject> sObjects)
        {
            // Stored without copying; passing null leaves SuperObject null.
            superObjects = sObjects;
        }
        /// <summary>
        /// jobsheet override
        /// </summary>
        /// <param name="sObjects"></param>
        public ReportWrapper(List<JobSheetSummaryReport> sObjects)
        {
            // A new list is built item by item because a List<JobSheetSummaryReport> cannot be
            // assigned to a List<IPrintReportSuperObject>, since generic lists are not covariant.
            superObjects = new List<IPrintReportSuperObject>();
            foreach (JobSheetSummaryReport job in sObjects)
            {
                superObjects.Add(job);
            }
        }

        /// <summary>
        /// quotesummaryobject override
        /// </summary>
        /// <param name="sObjects"></param>
        public ReportWrapper(List<QuoteSummaryReport> sObjects)
        {
            superObjects = new List<IPrintReportSuperObject>();
            foreach (QuoteSummaryReport job in sObjects)
            {
                superObjects.Add(job);
            }
        }

        public ReportWrapper(List<SalesEnquirySummaryReport> sObjects)
        {
            // Each remaining constructor repeats this copy for one summary type; the input list is
            // left unchanged and items keep their order.
            superObjects = new List<IPrintReportSuperObject>();
            foreach (SalesEnquirySummaryReport job in sObjects)
            {
                superObjects.Add(job);
            }
        }
        public ReportWrapper(List<CallSummaryReport> sObjects)
        {
            superObjects = new List<IPrintReportSuperObject>();
            foreach (CallSummaryReport job in sObjects)
            {
                superObjects.Add(job);
            }
        }
        public ReportWrapper(List<ProjectSummaryReport> sObjects)
        {
            superObjects = new List<IPrintReportSuperObject>();
            foreach (ProjectSummaryReport job in sObjects)
            {
                superObjects.Add(job);
            }
        }
        public ReportWrapper(List<InvoiceSummaryReport> sObjects)
        {
            superObjects = new List<IPrintReportSuperObject>();
            foreach (InvoiceSummaryReport job in sObjects)
            {
                superObjects.Add(job);
            }
        }
        public ReportWrapper(List<CreditSummaryReport> sObjects)
        {
            superObjects = new List<IPrintReportSuperObject>();
            foreach (CreditSummaryReport job in sObjects)
            {
                superObjects.Add(job);
            }
        }
        public ReportWrapper(List<CompanySummaryReport> sObjects)
        {
            superObjects = new List<IPrintReportSuperObject>();
            foreach (CompanySummaryReport job in sObjects)
            {
                superObjects.Add(job);
            }
        }

    }
}
