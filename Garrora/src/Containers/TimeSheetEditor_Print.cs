/*
 * Carries the data for a printed timesheet: a list of TimeSheetItemContainer rows plus header
 * strings for print date, engineer and date range. Its IIsPrintable members return fixed names,
 * this type, or the object itself, so callers fill the public properties and pass the whole object
 * on.
 */
using System.Collections.Generic;
using Garrora.Interfaces;

namespace Garrora.Containers
{
    public class TimeSheetEditor_Print : IIsPrintable
    {
        public TimeSheetEditor_Print()
        {
            // Only Items gets a starting value; the header strings stay null until assigned.
            this.Items = new List<TimeSheetItemContainer>();
        }

        public List<TimeSheetItemContainer> Items { get; set; }
        /// <summary>
        /// PrintDate, StartDate and EndDate are plain strings, so any date formatting happens
        /// before they are assigned.
        /// </summary>
        public string PrintDate { get; set; }
        public string Engineer { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }

        #region IIsPrintable
        public string OutputFilename
        {
            get { return "TimeSheetEditor"; }
        }

        public string PrintName
        {
            get { return "Timesheet Editor"; }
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
