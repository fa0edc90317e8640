/*
 * Read-only row of a queued job list, with GarroraReportOptions attributes marking the columns and
 * captions used in lists and reports.
 */
using System;
using Garrora;

namespace Garrora.Interfaces
{
    public interface IQueuedJobList
    {
        /// <summary>
        /// JobNumber, Queued, Complete, Title and Prefix carry no GarroraReportOptions attribute,
        /// unlike most members below.
        /// </summary>
        int JobNumber { get; }

        [GarroraReportOptions(true, false, "Last Modified")]
        DateTime DateModified { get; }

        bool Queued { get; }

        bool Complete { get; }

        string Title { get; }

        string Prefix { get; }

        /// <summary>
        /// Start and end times are TimeSpan? with the TimeOnly display format, so a missing time
        /// stays null rather than a zero span.
        /// </summary>
        [GarroraReportOptions(true, false, "Start Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        TimeSpan? StartDate_Time { get; }

        [GarroraReportOptions(true, false, "End Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        TimeSpan? EndDate_Time { get; }

        /// <summary>
        /// The date halves have no attribute, so only the time halves are given captions.
        /// </summary>
        DateTime? StartDate_Date { get; }

        DateTime? EndDate_Date { get; }

        [GarroraReportOptions(true, false, "Garrora Jobs Engineer")]
        string LastSkynetEngineer { get; }

        /// <summary>
        /// The only member here whose attribute has true as its second argument.
        /// </summary>
        [GarroraReportOptions(true, true, "Company (owner)")]
        string CompanyName { get; }

        [GarroraReportOptions(true, false, "Location Address")]
        string LocationAddressAsString { get; }

        [GarroraReportOptions(true, false, "Site Description")]
        string LocationAddressDescription { get; }

        [GarroraReportOptions(true, false, "Category")]
        string CategoryString { get; }

        [GarroraReportOptions(true, false, "Status")]
        string StatusDescription { get; }

        [GarroraReportOptions(true, false, "Fault Code")]
        string FaultCodeClassificationDescription { get; }

        [GarroraReportOptions(true, false, "Order Ref")]
        string OrderRef { get; }

        [GarroraReportOptions(true, false, "Job Ref")]
        string JobRef { get; }

        [GarroraReportOptions(true, false, "Responsible Contact")]
        string ResponsibleContactName { get; }
    }
}
