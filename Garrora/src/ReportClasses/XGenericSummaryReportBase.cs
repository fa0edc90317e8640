/*
 * Abstract base for summary reports with chart support: each instance gets its own identifier, and
 * subclasses supply the result list, its element type, an aggregate container and chart data
 * points. A static helper maps a date to its ISO 8601 week-numbering year and week.
 */
using Garrora.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garrora.ReportClasses
{
    public abstract class XGenericSummaryReportBase : IChartSupport
    {
        public Guid Guid { get; private set; }

        public XGenericSummaryReportBase()
        {
            // Each construction draws a new Guid, and the private setter keeps it unchanged from
            // outside the class.
            Guid = Guid.NewGuid();
        }

        public abstract IList GetIList(List<string> selectedProperties, List<PropertyContainer> selectedColumns, List<PropertyContainer> subObjectSelectedColumns, out List<XReportGroupingSpecBase> groups, ReportSuperObject.ProgressDelegate progressDelegate, XReportSuperObject.eMultipleClassificationGroupingMode XSummaryClassificationGroupingMode, IList results);
        public abstract Type GetResultObjectType();
        public abstract XReportSuperObjectAggregateContainerBase GetAggContainer();
        public abstract List<ChartDataPointContainer> BuildChartData(IList objectArray, SeriesInfo __Series, List<string> __ArgumentPropertyNames, List<Type> __ArgumentPropertyTypes, List<SeriesArgumentType> __ArgumentTypes, List<PropertyContainer.eGroupingOption> __ArgumentGroupingOptions, Boolean combineClassifications);

        #region Dates

        public static YearAndWeek GetIso8601WeekOfYear(DateTime time)
        {
            var day = System.Globalization.CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);

            // Shifting Monday to Wednesday to Thursday to Saturday lets the FirstFourDayWeek rule
            // give the ISO week; Monday 31 Dec 2018 becomes 3 Jan 2019, week 1.
            if ((int)day >= (int)DayOfWeek.Monday && (int)day <= (int)DayOfWeek.Wednesday)
            {
                time = time.AddDays(3);
            }

            byte weekNo = (byte)System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, System.Globalization.CalendarWeekRule.FirstFourDayWeek, System.DayOfWeek.Monday);

            // A week of 52 or more in January belongs to the previous year: Friday 1 Jan 2021
            // gives week 53, Year 2020.
            return new YearAndWeek()
            {
                Year = weekNo >= 52 & time.Month == 1
                        ? time.Year - 1
                        : time.Year,

                Week = weekNo
            };
        }

        #endregion Dates
    }
}
