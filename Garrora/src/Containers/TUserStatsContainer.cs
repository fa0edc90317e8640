/*
 * Holds the figures for a printable tech support statistics report: per-user stats, a start and
 * end date, totals for open, in-progress and processed items, the chased incidents, and averages.
 * Each figure is a plain value set by the caller, and nothing here computes or checks them.
 * Through IIsPrintable it supplies a fixed print name, filename and table name and returns itself
 * as the object to print.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Containers
{
    public class TUserStatsContainer : IIsPrintable 
    {
        #region IIsPrintable Members
        int _TotalOpenToday;
        int _TotalOpen;
        int _TotalInProgressToday;
        int _TotalProcessedToday;
        int _TotalProcessedTotal;
        /// <summary>
        /// No list is created here, so this stays null until it is assigned.
        /// </summary>
        List<TIncidentItem> _ChasedIncidents;
        /// <summary>
        /// Defaults to zero until it is set.
        /// </summary>
        float _AveragePerPerson;
        TimeSpan _AvarageLength;
   
        /// <summary>
        /// This also has no initial list and stays null until it is set.
        /// </summary>
        public List<TUserStat> UserStats
        {
            get;
            set;
        }

        public DateTime StartDate
        {
            get;
            set;
        }
        public DateTime EndDate
        {
            get;
            set;
        }

        public string OutputFilename
        {
            get
            {
                return "UserStatsContainer";
            }
        }

        public int TotalOpenToday
        {
            get { return _TotalOpenToday; }
            set { _TotalOpenToday = value; }
        }

        public int TotalOpen
        {
            get { return _TotalOpen; }
            set { _TotalOpen = value; }
        }

        public int TotalInProgressToday
        {
            get { return _TotalInProgressToday; }
            set { _TotalInProgressToday = value; }
        }

        public int TotalProcessedToday
        {
            get { return _TotalProcessedToday; }
            set { _TotalProcessedToday = value; }
        }

        public int TotalProcessedTotal
        {
            get { return _TotalProcessedTotal; }
            set { _TotalProcessedTotal = value; }
        }

        public List<TIncidentItem> ChasedIncidents
        {
            get { return _ChasedIncidents; }
            set { _ChasedIncidents = value; }
        }

        public float AveragePerPerson
        {
            get { return _AveragePerPerson; }
            set { _AveragePerPerson = value; }
        }

        /// <summary>
        /// Holds the average as a TimeSpan, which defaults to zero length.
        /// </summary>
        public TimeSpan AvarageLength
        {
            get { return _AvarageLength; }
            set { _AvarageLength = value; }
        }

        public string PrintName
        {
            get { return "Tech Support stats"; }
        }

        public Type PrintType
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
