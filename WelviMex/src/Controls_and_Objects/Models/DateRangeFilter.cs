/*
 * Holds a chosen date window and turns it into a search criteria group for one field. Start, End
 * and AllDates raise change notifications on set. Setting AllDates switches the filter off: the
 * description becomes empty and the search group is null, so a FilterModel leaves it out. The
 * constructor calls Reset, so a new instance starts with a three-month window instead of default
 * dates.
 */
using Core;
using DevExpress.Xpf.Grid;
using System;


namespace WelviMex.Controls_and_Objects.Models
{
    public class DateRangeFilter : FilterBaseModel
    {
        private DateTime _end;
        private DateTime _start;
        private bool _allDates;

        /// <summary>
        /// When true, the search group also matches records whose FilterField is null.
        /// </summary>
        public bool IncludeNullDates { get; set; }
        public DateTime Start
        {
            get { return _start; }
            set
            {
                _start = value;
                RaisePropertyChanged("Start");
            }
        }
        public DateTime End
        {
            get { return _end; }
            set
            {
                _end = value;
                RaisePropertyChanged("End");
            }
        }
        public bool AllDates
        {
            get { return _allDates; }
            set
            {
                _allDates = value;
                RaisePropertyChanged("AllDates");
            }
        }

        /// <summary>
        /// Passed unchanged into each search item; Reset leaves this and IncludeNullDates as they
        /// are.
        /// </summary>
        public string FilterField { get; set; }

        public override string FilterDescription
        {
            get
            {
                if (AllDates == true)
                {
                    return "";
                }
                return string.Format("Showing date from {0} - {1}", _start.ToShortDateString(), _end.ToShortDateString());
            }
        }

        public DateRangeFilter()
        {
            Reset();
        }

        public override Garrora.Search.TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            if (AllDates == true)
            {
                return null;
            }
            else
            {
                // The time of day is dropped from both ends, so a Start set to late afternoon
                // still begins the range at midnight of that day.
                DateTime start = new DateTime(Start.Year, Start.Month, Start.Day, 0, 0, 0);
                DateTime end = new DateTime(End.Year, End.Month, End.Day, 0, 0, 0);

                Garrora.Search.TSearchCriteriaGroup listboxItems = new Garrora.Search.TSearchCriteriaGroup(Garrora.Search.eSearchLogicOperator.AND);

                listboxItems.Items.Add(new Garrora.Search.TSearchCriteriaItem(FilterField, Garrora.Search.eSearchOperator.BETWEEN, start, end));

                if (IncludeNullDates == true)
                {
                    // The switch to OR is what lets the null check widen the range; under AND no
                    // record could be both in range and null.
                    listboxItems.LogicOperator = Garrora.Search.eSearchLogicOperator.OR;
                    listboxItems.Items.Add(new Garrora.Search.TSearchCriteriaItem(FilterField, Garrora.Search.eSearchOperator.IS, null));
                }
                return listboxItems;
            }


        }

        public override void Reset()
        {
            // Anchors on the first of the current month. AddMonths crosses year boundaries, so in
            // the first month of a year Start falls on the first of the eleventh month of the
            // previous year and End on the first of the second month.
            DateTime NowPeriodStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            Start = NowPeriodStart.AddMonths(-2);
            End = NowPeriodStart.AddMonths(1);
            AllDates = false;
        }

    }
}
