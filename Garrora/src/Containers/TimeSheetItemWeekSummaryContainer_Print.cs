/*
 * Holds weekly timesheet summary rows for printing and works out column totals from them on
 * demand. Each Total_ property and Grand_Total calls GetTotal, which adds up one hours column
 * across Items and formats the sum by reading the Settings.TimeSheets analysis options. Nothing is
 * cached, so totals reflect Items and the settings at the moment they are read.
 */
using System;
using System.Collections.Generic;
using Garrora.Interfaces;
using Garrora.Utilities;

namespace Garrora.Containers
{
    public class TimeSheetItemWeekSummaryContainer_Print : IIsPrintable
    {
        #region IIsPrintable
        public List<TimeSheetItemWeekSummaryContainer> Items { get; set; }
        public string OutputFilename
        {
            get { return "TimeSheetWeeklySummary"; }
        }

        /// <summary>
        /// Sums one hours column over all rows and returns it as text; with grandTotal true the day
        /// is ignored and TotalHours_WEEK is summed. A row counts only when its value is non-null
        /// and IncludeInTotal is true. For example, Monday values 2.5 and 1.25 on included rows
        /// plus 4 on an excluded row give 3.75; an empty list gives 0.
        /// </summary>
        private string GetTotal(DayOfWeek day, List<TimeSheetItemWeekSummaryContainer> weekSummaryItems, bool grandTotal)
        {
            string result = "";

            decimal value;
            value = 0;

            foreach (TimeSheetItemWeekSummaryContainer row in weekSummaryItems)
            {
                // The grand total branch runs first and skips the day checks, so the day passed
                // with grandTotal true has no effect.
                if (grandTotal)
                {
                    if (row.TotalHours_WEEK != null && row.IncludeInTotal)
                    {
                        value += (decimal)row.TotalHours_WEEK;
                    }
                    continue;
                }

                // Each DayOfWeek value has its own branch picking the matching column, so every
                // day of the week is covered.
                if (day == System.DayOfWeek.Monday)
                {
                    if (row.TotalHours_MON != null && row.IncludeInTotal)
                    {
                        value += (decimal)row.TotalHours_MON;
                    }
                    continue;
                }
                else if (day == System.DayOfWeek.Tuesday)
                {
                    if (row.TotalHours_TUE != null && row.IncludeInTotal)
                    {
                        value += (decimal)row.TotalHours_TUE;
                    }
                    continue;
                }
                else if (day == System.DayOfWeek.Wednesday)
                {
                    if (row.TotalHours_WED != null && row.IncludeInTotal)
                    {
                        value += (decimal)row.TotalHours_WED;
                    }
                    continue;
                }
                else if (day == System.DayOfWeek.Thursday)
                {
                    if (row.TotalHours_THU != null && row.IncludeInTotal)
                    {
                        value += (decimal)row.TotalHours_THU;
                    }
                    continue;
                }
                else if (day == System.DayOfWeek.Friday)
                {
                    if (row.TotalHours_FRI != null && row.IncludeInTotal)
                    {
                        value += (decimal)row.TotalHours_FRI;
                    }
                    continue;
                }
                else if (day == System.DayOfWeek.Saturday)
                {
                    if (row.TotalHours_SAT != null && row.IncludeInTotal)
                    {
                        value += (decimal)row.TotalHours_SAT;
                    }
                    continue;
                }
                else if (day == System.DayOfWeek.Sunday)
                {
                    if (row.TotalHours_SUN != null && row.IncludeInTotal)
                    {
                        value += (decimal)row.TotalHours_SUN;
                    }
                    continue;
                }
            }

            // The sum is turned into text by display format; if the setting is neither Decimal nor
            // HoursAndMinutes, the empty string set at the start is returned.
            if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
            {
                // With cumulative rounding on, the unrounded sum is shown; otherwise it is rounded
                // via Rounding.Round to AnalysisDecimalPlaces before conversion.
                if (Settings.TimeSheets.AnalysisCumulativeRounding)
                    result = value.ToString();
                else
                    result = Rounding.Round(value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
            }
            else if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
            {
                // In hours-and-minutes mode the decimal sum is passed to
                // TimeSheetItemWeekSummaryContainer.FormatTime for display.
                result = TimeSheetItemWeekSummaryContainer.FormatTime(value);
            }

            return result;
        }

        public TimeSheetItemWeekSummaryContainer_Print()
        {
            this.Items = new List<TimeSheetItemWeekSummaryContainer>();
        }

        public DateTime PrintDate { get; set; }
        public string Engineer { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }

        /// <summary>
        /// These day properties are recomputed on every read by walking all Items, so each read
        /// costs one pass over the list.
        /// </summary>
        public string Total_MON
        {
            get { return GetTotal(System.DayOfWeek.Monday, this.Items, false); }
        }

        public string Total_TUE
        {
            get { return GetTotal(System.DayOfWeek.Tuesday, this.Items, false); }
        }
        public string Total_WED
        {
            get { return GetTotal(System.DayOfWeek.Wednesday, this.Items, false); }
        }
                
        public string Total_THU
        {
            get { return GetTotal(System.DayOfWeek.Thursday, this.Items, false); }
        }
                
        public string Total_FRI
        {
            get { return GetTotal(System.DayOfWeek.Friday, this.Items, false); }
        }

        public string Total_SAT
        {
            get { return GetTotal(System.DayOfWeek.Saturday, this.Items, false); }
        }
                    
        public string Total_SUN
        {
            get { return GetTotal(System.DayOfWeek.Sunday, this.Items, false); }
        }

        /// <summary>
        /// Monday is passed only to fill the parameter; with grandTotal true GetTotal sums
        /// TotalHours_WEEK instead.
        /// </summary>
        public string Grand_Total
        {
            get { return GetTotal(System.DayOfWeek.Monday, this.Items, true); }
        }              
        #endregion

        #region IIsPrintable Implementation
        public string PrintName
        {
            get { return "Timesheet Analysis"; }
        }
        
        public System.Type PrintType
        {
            get { return this.GetType(); }
        }

        public string PrintDatabaseTableName
        {
            get { return "ONID"; }
        }

        public object GetInternalObject
        {
            get { return this; }
        }

        public bool UseInternalObjectAsRoot
        {
            get { return false; }
        }
        #endregion
    }
}
