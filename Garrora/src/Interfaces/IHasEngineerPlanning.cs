using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    /// <summary>
    /// Planning entries for a scheduled event. Date and time are held apart, so any of the four
    /// values can be null on its own.
    /// </summary>
    public interface IHasEngineerPlanning
    {
        #region Properties

        int ID { get; }

        /// <summary>
        /// TEntryPlanning items related to this void
        /// </summary>
        List<TEngineerPlanning> EngineerPlanningsEntries { get; }

        /// <summary>
        /// TEntryPlanning items including items flagged as deleted
        /// </summary>
        List<TEngineerPlanning> EngineerPlanningsEntriesIncludingDeleted { get; }

        /// <summary>
        /// All day flag for the event
        /// </summary>
        bool AllDay { get; }

        /// <summary>
        /// Start date in local time (no time)
        /// </summary>
        Nullable<DateTime> StartDate_Date { get; }

        /// <summary>
        /// End date in local time (no time)
        /// </summary>
        Nullable<DateTime> EndDate_Date { get; }

        /// <summary>
        /// Start time in local time (no date)
        /// </summary>
        Nullable<TimeSpan> StartDate_Time { get; }

        /// <summary>
        /// End time in local time (no date)
        /// </summary>
        Nullable<TimeSpan> EndDate_Time { get; }

        #endregion Properties
    }
}
