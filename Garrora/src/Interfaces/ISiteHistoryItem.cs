/*
 * Read-only row of a site's history list, extending IHasClassifications, with GarroraReportOptions
 * attributes captioning each member; entries carry a type, number, dates, work notes, completion
 * state, location and three money totals.
 */
using System;
using System.Linq;
using Garrora.Data;


namespace Garrora.Interfaces
{
    public interface ISiteHistoryItem : IHasClassifications
    {
        /// <summary>
        /// CompanyName, NoAndPrefix and LocationAddressDescription are the only members with false
        /// as the second attribute argument.
        /// </summary>
        [GarroraReportOptions(true, false, "Company Name")]
        string CompanyName { get; }

        [GarroraReportOptions(true, true, "Type")]
        string SiteHistoryItemType { get; }

        /// <summary>
        /// No and Title are attributed without a caption.
        /// </summary>
        [GarroraReportOptions(true, true)]
        int No { get; }

        [GarroraReportOptions(true, false, "Full No")]
        string NoAndPrefix { get; }

        /// <summary>
        /// Start, end and complete dates are all nullable.
        /// </summary>
        [GarroraReportOptions(true, true, "Start Date")]
        DateTime? StartDate { get; }

        [GarroraReportOptions(true, true, "End Date")]
        DateTime? EndDate { get; }

        [GarroraReportOptions(true, true)]
        string Title { get; }

        /// <summary>
        /// Work to be done, actual work done and job notes are three separate text columns.
        /// </summary>
        [GarroraReportOptions(true, true, "Work To Be Done")]
        string SiteHistory_WorkToBeDone { get; }
        
        [GarroraReportOptions(true, true, "Job Sheet Actual Work Done")]
        string SiteHistory_JobActualWorkDone { get; }
        
        [GarroraReportOptions(true, true, "Job Sheet Notes")]
        string SiteHistory_JobNotes { get; }

        /// <summary>
        /// A bool?, so an entry can be neither complete nor incomplete.
        /// </summary>
        [GarroraReportOptions(true, true, "Complete")]
        bool? Complete_Null { get; }

        [GarroraReportOptions(true, true, "Complete Date")]
        DateTime? CompleteDate { get; }

        [GarroraReportOptions(true, false, "Location Address Description")]
        string LocationAddressDescription { get; }

        [GarroraReportOptions(true, true, "Location Address")]
        string LocationAddressSingleLine { get; }

        /// <summary>
        /// Times, materials and misc totals are decimal? with Money format and Sum summary, so an
        /// entry can have no value for any of them.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Times", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        decimal? SiteHistory_TotalTimesNativeCurrency { get; }

        [GarroraReportOptions(true, true, "Total Materials", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        decimal? SiteHistory_TotalMaterialsNativeCurrency { get; }

        [GarroraReportOptions(true, true, "Total Misc", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        decimal? SiteHistory_TotalMiscNativeCurrency { get; }
    }
}
