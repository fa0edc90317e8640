/*
 * Produces UK and Irish public holidays in a date range as SpecialDayItem entries, from the five
 * region flags in Settings.Scheduler. GetFixedList turns the flags into a list of selected
 * regions. For each calendar year the range touches, it works out fixed dates, first and last
 * Mondays, weekend substitutes and Easter-based days, and appends each one that falls in range,
 * usually only when a region it applies to is selected. A few years use hard-coded dates in place
 * of the computed May and June Mondays. GetUserList stands apart and returns a new empty list;
 * neither method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using Core.Exceptions;

namespace Garrora
{
    /// <summary>
    /// Builds the holiday list shown in the scheduler for the regions switched on in
    /// Settings.Scheduler.
    /// </summary>
    public class SpecialDays
    {
        /// <summary>
        /// Gives back a freshly created list on every call, so a caller can add to or change it
        /// without affecting later calls; the shown body adds no entries.
        /// </summary>
        public static List<SpecialDayItem> GetUserList(DateTime startDate, DateTime endDate)
        {
            // A new instance each time, so two calls never share the same list object.
            List<SpecialDayItem> result = new List<SpecialDayItem>();

            return result;
        }

        /// <summary>
        /// Returns holidays from startDate to endDate inclusive, compared by date only, so any time
        /// of day on either bound is ignored. Every calendar year the range touches is worked out
        /// in full and each entry is then filtered. A range from 20 Dec 2023 to 5 Jan 2024
        /// therefore visits both 2023 and 2024.
        /// </summary>
        public static List<SpecialDayItem> GetFixedList(DateTime startDate, DateTime endDate)
        {
            // The selected regions. A computed holiday is checked against this list for any region
            // that observes it.
            List<ePublicHolidaySet> hSets = new List<ePublicHolidaySet>();
            // The five flags are read once at the start of each call, so changing a setting
            // affects only later calls, not a list already returned.
            if (Settings.Scheduler.BankHolidays_England)
            {
                hSets.Add(ePublicHolidaySet.England);
            }
            if (Settings.Scheduler.BankHolidays_Ireland)
            {
                hSets.Add(ePublicHolidaySet.Ireland);
            }
            if (Settings.Scheduler.BankHolidays_NorthernIreland)
            {
                hSets.Add(ePublicHolidaySet.NorthernIreland);
            }
            if (Settings.Scheduler.BankHolidays_Scotland)
            {
                hSets.Add(ePublicHolidaySet.Scotland);
            }
            if (Settings.Scheduler.BankHolidays_Wales)
            {
                hSets.Add(ePublicHolidaySet.Wales);
            }


            // Entries are appended in the order they are worked out, not sorted by date. Within a
            // year the Easter holidays come after the December ones, so a caller that needs date
            // order must sort the list itself.
            List<SpecialDayItem> result = new List<SpecialDayItem>();
            // d1 is reused for each holiday and reset before each one. The Christmas Day value
            // must still be in d1 when the weekend check after Boxing Day runs.
            for (int year = startDate.Year; year <= endDate.Year; year++)
            {
                DateTime d1;
                DateTime d2;
                // a to n hold the intermediate terms of the Easter calculation further down. They
                // are declared inside the loop, so each year starts from fresh values.
                int a;
                int b;
                int c;
                int d;
                int e;
                int f;
                int g;
                int h;
                int i;
                int k;
                int l;
                int m;
                int n;
                DateTime easterDate;
                DateTime goodFriday;
                DateTime easterMonday;
                // The date is built at midnight, and the range bounds are compared through their
                // Date part, so a start of 1 January 10:00 still includes this day.
                d1 = new DateTime(year, 1, 1);
                // hSets can hold only the five values added above, so this test is true exactly
                // when at least one region is selected. The same form is used for the other
                // holidays that apply to every region.
                if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland) || hSets.Contains(ePublicHolidaySet.Ireland))
                {
                    // New Year's Day is created without adding anything to IncludedCountries,
                    // unlike the region-specific entries below.
                    if (d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("New Years Day", d1);
                        result.Add(specialDayItem);
                    }

                    // New Year substitute days are worked out from the weekday.
                    if (d1.DayOfWeek == DayOfWeek.Sunday)
                    {
                        // A Sunday New Year moves to Monday 2 January; 1 January 2023 was a
                        // Sunday, so 2 January 2023 is added.
                        DateTime busDay = d1.AddDays(1);
                        if (busDay >= startDate.Date && busDay <= endDate.Date)
                        {
                            result.Add(new SpecialDayItem("Bank Holiday (New Year's Day Substitute)", busDay));
                        }
                    }
                    else if (d1.DayOfWeek == DayOfWeek.Saturday)
                    {
                        // A Saturday New Year skips the Sunday to Monday 3 January; 1 January 2022
                        // was a Saturday, so 3 January 2022 is added.
                        DateTime busDay = d1.AddDays(2);
                        if (busDay >= startDate.Date && busDay <= endDate.Date)
                        {
                            result.Add(new SpecialDayItem("Bank Holiday (New Year's Day Substitute)", busDay));
                        }
                    }
                }

                // The Scottish 2 January holiday moves to Monday when it falls on a weekend. In
                // 2021 the 2nd was a Saturday, so the holiday becomes Monday 4 January.
                d1 = new DateTime(year, 1, 2);
                // This weekend shift is worked out for every year, even when Scotland is not
                // selected; the region check only comes at the point of adding.
                if (d1.DayOfWeek == DayOfWeek.Saturday)
                {
                    d1 = d1.AddDays(2);
                }
                else if (d1.DayOfWeek == DayOfWeek.Sunday)
                {
                    d1 = d1.AddDays(1);
                }

                // Scotland is both passed to the constructor and added to IncludedCountries, so
                // IncludedCountries names the region regardless of what the constructor does with
                // its third argument.
                if (hSets.Contains(ePublicHolidaySet.Scotland) && d1 >= startDate.Date && d1 <= endDate.Date)
                {
                    SpecialDayItem specialDayItem = new SpecialDayItem("Bank Holiday", d1, ePublicHolidaySet.Scotland);
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                    result.Add(specialDayItem);
                }

                // When 1 January is a Saturday the step above gives Monday 3 January, the New
                // Year substitute, so Tuesday 4 January is added as a second substitute.
                if (new DateTime(year, 1, 1).DayOfWeek == DayOfWeek.Saturday)
                {
                    // This extra day is needed only for the Saturday case. When 1 January is a
                    // Sunday, the 2 January holiday lands on Monday the 2nd, which already follows
                    // the New Year substitute.
                    d1 = new DateTime(year, 1, 4);
                    if (hSets.Contains(ePublicHolidaySet.Scotland) && d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Bank Holiday (2nd New Year's Day Substitute)", d1, ePublicHolidaySet.Scotland);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                        result.Add(specialDayItem);
                    }
                }

                // St Patrick's Day stays on 17 March whatever the weekday.
                d1 = new DateTime(year, 3, 17);
                // One entry serves both Irish regions: it is added when either is selected, and
                // both are listed in IncludedCountries.
                if (hSets.Contains(ePublicHolidaySet.NorthernIreland) || hSets.Contains(ePublicHolidaySet.Ireland))
                {
                    if (d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("St. Patrick's Day", d1, ePublicHolidaySet.Ireland);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                        result.Add(specialDayItem);
                    }
                }

                // In 2020 and 2022 fixed dates replace the computed first Monday in May. In 2020
                // the UK regions get Friday 8 May and Ireland gets Monday 4 May, as separate
                // entries.
                if (year == 2020)
                {
                    // 8 May 2020 was a Friday, so this entry breaks the Monday pattern the other
                    // May holidays follow.
                    SpecialDayItem specialDayItem = new SpecialDayItem("May Bank Holiday", new DateTime(2020, 5, 8));
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                    if (specialDayItem.Date >= startDate.Date && specialDayItem.Date <= endDate.Date)
                    {
                        result.Add(specialDayItem);
                    }
                    // specialDayItem is reassigned to a new object, so the UK entry already added
                    // to the result is not changed by the lines below.
                    specialDayItem = new SpecialDayItem("May Bank Holiday", new DateTime(2020, 5, 4));
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                    if (specialDayItem.Date >= startDate.Date && specialDayItem.Date <= endDate.Date)
                    {
                        result.Add(specialDayItem);
                    }
                }
                else if (year == 2022)
                {
                    // 2 May 2022 is also what the first-Monday loop would give, because 1 May 2022
                    // was a Sunday. Only the way the entries are split by region differs from
                    // other years.
                    SpecialDayItem specialDayItem = new SpecialDayItem("May Bank Holiday", new DateTime(2022, 5, 2));
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                    specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                    if (specialDayItem.Date >= startDate.Date && specialDayItem.Date <= endDate.Date)
                    {
                        result.Add(specialDayItem);
                    }

                    // A separate object is used so the UK and Irish entries each keep their own
                    // IncludedCountries list, even though both share the same date.
                    SpecialDayItem specialDayItem2 = new SpecialDayItem("May Bank Holiday", new DateTime(2022, 5, 2));
                    specialDayItem2.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                    if (specialDayItem2.Date >= startDate.Date && specialDayItem2.Date <= endDate.Date)
                    {
                        result.Add(specialDayItem2);
                    }
                }
                else
                {
                    // First Monday in May: step forward from 1 May, at most six days. In 2021, 1
                    // May was a Saturday, so the result is 3 May.
                    d1 = new DateTime(year, 5, 1);
                    // The loop always ends, since one of any seven consecutive days is a Monday.
                    // It steps from 1 May to 7 May at most.
                    while (d1.DayOfWeek != DayOfWeek.Monday)
                    {
                        d1 = d1.AddDays(1);
                    }

                    // In ordinary years a single entry lists all five regions, whereas 2020 and
                    // 2022 split Ireland into an entry of its own.
                    if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland) || hSets.Contains(ePublicHolidaySet.Ireland))
                    {
                        if (d1 >= startDate.Date && d1 <= endDate.Date)
                        {
                            SpecialDayItem specialDayItem = new SpecialDayItem("May Bank Holiday", d1);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                            result.Add(specialDayItem);
                        }
                    }
                }

                // In 2012 and 2022 fixed June days replace the last Monday in May for the UK
                // regions.
                if (year == 2012)
                {
                    // 4 and 5 June 2012 are Monday and Tuesday. Both days are added here, and the
                    // last-Monday-in-May step below is skipped for this year.
                    d1 = new DateTime(year, 6, 4);
                    if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland))
                    {
                        if (d1 >= startDate.Date && d1 <= endDate.Date)
                        {
                            SpecialDayItem specialDayItem = new SpecialDayItem("Bank Holiday", d1);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                            result.Add(specialDayItem);
                        }

                        // This is checked inside the same region test as 4 June, so both days
                        // appear or neither does, apart from the range filter.
                        d1 = new DateTime(year, 6, 5);
                        if (d1 >= startDate.Date && d1 <= endDate.Date)
                        {
                            SpecialDayItem specialDayItem = new SpecialDayItem("Bank Holiday", d1);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                            result.Add(specialDayItem);
                        }
                    }
                }
                else if (year == 2022)
                {
                    // 2 and 3 June 2022 are Thursday and Friday; each one is guarded by its own
                    // region test and range check.
                    d1 = new DateTime(year, 6, 2);
                    if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland))
                    {
                        if (d1 >= startDate.Date && d1 <= endDate.Date)
                        {
                            SpecialDayItem specialDayItem = new SpecialDayItem("Spring Bank Holiday", d1);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                            result.Add(specialDayItem);
                        }
                    }

                    d1 = new DateTime(year, 6, 3);
                    if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland))
                    {
                        if (d1 >= startDate.Date && d1 <= endDate.Date)
                        {
                            SpecialDayItem specialDayItem = new SpecialDayItem("Platinum Jubilee Bank Holiday", d1);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                            result.Add(specialDayItem);
                        }
                    }

                    // Ireland's 2022 June holiday is an entry separate from the UK ones.
                    d1 = new DateTime(year, 6, 6);
                    // 6 June 2022 is a Monday, and this entry lists only Ireland.
                    if (hSets.Contains(ePublicHolidaySet.Ireland))
                    {
                        if (d1 >= startDate.Date && d1 <= endDate.Date)
                        {
                            SpecialDayItem specialDayItem = new SpecialDayItem("Spring Bank Holiday", d1);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                            result.Add(specialDayItem);
                        }
                    }
                }
                else
                {
                    // Last Monday in May: step back from 31 May. In 2023, 31 May was a Wednesday,
                    // so the result is 29 May.
                    d1 = new DateTime(year, 5, 31);
                	// Counting back from 31 May reaches 25 May at the earliest, so the result
                	// always stays within May.
                	while (d1.DayOfWeek != DayOfWeek.Monday)
                    {
                        d1 = d1.AddDays(-1);
                    }

                	// Ireland is not part of this test, so an Ireland-only selection gets no
                	// late-May entry in ordinary years.
                	if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland))
                    {
                        if (d1 >= startDate.Date && d1 <= endDate.Date)
                        {
                            SpecialDayItem specialDayItem = new SpecialDayItem("Spring Day Bank Holiday", d1);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                            specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                            result.Add(specialDayItem);
                        }
                    }
                }


                // 12 July stays on that date whatever the weekday.
                d1 = new DateTime(year, 7, 12);
                if (hSets.Contains(ePublicHolidaySet.NorthernIreland))
                {
                    if (d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Battle of the Boyne", d1);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                        result.Add(specialDayItem);
                    }
                }

                // First Monday in August, for Scotland and Ireland.
                d1 = new DateTime(year, 8, 1);
                // In 2023, 1 August was a Tuesday, so the loop stops at Monday 7 August.
                while (d1.DayOfWeek != DayOfWeek.Monday)
                {
                    d1 = d1.AddDays(1);
                }

                // The Monday is computed for every year, and only the adding step depends on
                // Scotland or Ireland being selected.
                if (hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.Ireland))
                {
                    if (d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Summer Bank Holiday", d1);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                        result.Add(specialDayItem);
                    }
                }

                // Last Monday in August, for England, Wales and Northern Ireland. In 2023, 31
                // August was a Thursday, giving 28 August.
                d1 = new DateTime(year, 8, 31);
                // Stepping back from 31 August gives a date between 25 and 31 August.
                while (d1.DayOfWeek != DayOfWeek.Monday)
                {
                    d1 = d1.AddDays(-1);
                }

            	// This entry and the early-August one share the name Summer Bank Holiday, but they
            	// list different regions.
            	if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.NorthernIreland))
                {
                    if (d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Summer Bank Holiday", d1);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                        result.Add(specialDayItem);
                    }
                }

                // Last Monday in October, for Ireland only.
                d1 = new DateTime(year, 10, 31);
                // In 2023, 31 October was a Tuesday, so the loop stops at Monday 30 October.
                while (d1.DayOfWeek != DayOfWeek.Monday)
                {
                    d1 = d1.AddDays(-1);
                }

            	if (hSets.Contains(ePublicHolidaySet.Ireland))
                {
                    if (d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("October Bank Holiday", d1);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                        result.Add(specialDayItem);
                    }
                }

                // 30 November is used as it falls, with no move for a weekend.
                d1 = new DateTime(year, 11, 30);
            	if (hSets.Contains(ePublicHolidaySet.Scotland))
                {
                    // The region list names Scotland only, matching the selection test above.
                    if (d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("St. Andrew's Day", d1);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                        result.Add(specialDayItem);
                    }
                }

                // d1 keeps this Christmas Day value until the weekend check after Boxing Day.
                d1 = new DateTime(year, 12, 25);
                // Christmas Day, Boxing Day and their substitutes are created without adding any
                // region to IncludedCountries.
                if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland) || hSets.Contains(ePublicHolidaySet.Ireland))
                {
                    if (d1 >= startDate.Date && d1 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Christmas Day", d1);
                        result.Add(specialDayItem);
                    }

                    // A Sunday Christmas gets Tuesday 27th as its substitute.
                    if (d1.DayOfWeek == DayOfWeek.Sunday)
                    {
                        // 25 December 2022 was a Sunday, so Tuesday 27 December 2022 is added.
                        // Boxing Day that year is Monday the 26th, so neither weekend branch below
                        // applies.
                        DateTime busDay = new DateTime(year, 12, 27);
                        if (busDay >= startDate.Date && busDay <= endDate.Date)
                        {
                            result.Add(new SpecialDayItem("Bank Holiday (Christmas Day Substitute)", busDay));
                        }
                    }
                }

                // d2 keeps Boxing Day for the Saturday test below. It is compared together with
                // d1, which still holds Christmas Day.
                d2 = new DateTime(year, 12, 26);
                if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland) || hSets.Contains(ePublicHolidaySet.Ireland))
                {
                    if (d2 >= startDate.Date && d2 <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Boxing Day", d2);
                        result.Add(specialDayItem);
                    }
                }

                // When Christmas is a Saturday, Monday 27th and Tuesday 28th are added; in 2021
                // that gives 27 and 28 December. When only Boxing Day is a Saturday, Christmas is
                // a Friday and Monday 28th is added.
                DateTime dec27 = new DateTime(year, 12, 27);
                DateTime dec28 = new DateTime(year, 12, 28);
                // hSets.Count > 0 is the same condition as the five-region test used above,
                // written more briefly.
                if (hSets.Count > 0 && d1.DayOfWeek == DayOfWeek.Saturday)
                {
                    if (dec27 >= startDate.Date && dec27 <= endDate.Date)
                    {
                        result.Add(new SpecialDayItem("Bank Holiday", dec27));
                    }
                    if (dec28 >= startDate.Date && dec28 <= endDate.Date)
                    {
                        result.Add(new SpecialDayItem("Bank Holiday", dec28));
                    }
                }
                else if (hSets.Count > 0 && d2.DayOfWeek == DayOfWeek.Saturday)
                {
                    // 26 December 2020 was a Saturday, so Monday 28 December 2020 is added. The
                    // 27th is skipped because the Christmas Day holiday itself falls on a Friday.
                    if (dec28 >= startDate.Date && dec28 <= endDate.Date)
                    {
                        result.Add(new SpecialDayItem("Bank Holiday", dec28));
                    }
                }

                //Gets the Easter date for the year passed. This is passed to a date array to work out the holidays that are based on easter day.
                a = year % 19;
                // For positive years, Math.Floor here gives the same result as integer division.
                b = Convert.ToInt32(Math.Floor(year / 100.0));
                // a places the year in the 19-year cycle, and b and c split it into the century
                // number and the year within the century. The later terms are built from these
                // three.
                c = year % 100;
                d = Convert.ToInt32(Math.Floor(b / 4.0));
                e = b % 4;
                f = Convert.ToInt32(Math.Floor(c / 4.0));
                g = c % 4;
                h = Convert.ToInt32(Math.Floor((b + 8) / 25.0));
                i = Convert.ToInt32(Math.Floor((b - h + 1) / 3.0));
                // j and p are declared here rather than with the other terms, but they too are
                // fresh for each year.
                int j = (19 * a + b - d - i + 15) % 30;
                k = (32 + 2 * e + 2 * f - j - g) % 7;
                // l is either 0 or 1 and corrects the cases where the date would otherwise come
                // out a week too late.
                l = Convert.ToInt32(Math.Floor((a + 11 * j + 22 * k) / 451.0));
                m = j + k - 7 * l + 114;
                n = Convert.ToInt32(Math.Floor(m / 31.0));
                // For 2025: a=11, b=20, c=25, d=5, e=0, f=6, g=1, h=1, i=6, j=23, k=6, l=0 and
                // m=143, so n=4 and p=20, giving Sunday 20 April.
                int p = m % 31 + 1;
                // Gregorian Easter Sunday, with n as the month (3 or 4) and p as the day. For
                // 2024: a=10, b=20, c=24, d=5, e=0, f=6, g=0, h=1, i=6, j=4, k=5, l=0 and m=123,
                // so n=3 and p=31, giving 31 March.
                easterDate = new DateTime(year, n, p);
                // Good Friday is two days before Easter Sunday and Easter Monday one day after.
                goodFriday = easterDate.AddDays(-2);
                // AddDays crosses month ends correctly, so Easter on 31 March 2024 gives Easter
                // Monday on 1 April 2024.
                easterMonday = easterDate.AddDays(1);

                // Good Friday covers the four UK regions, Easter Monday leaves out Scotland, and
                // Easter Day covers all five.
                if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.NorthernIreland))
                {
                    // For 2025 this gives Friday 18 April. Like every other holiday, it is dropped
                    // when it falls outside the range, even though the whole year was worked out.
                    if (goodFriday >= startDate.Date && goodFriday <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Good Friday", goodFriday);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                        result.Add(specialDayItem);
                    }
                }

                // This test names Ireland, which the Good Friday test does not, so an Ireland-only
                // selection still gets Easter Monday.
                if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Ireland) || hSets.Contains(ePublicHolidaySet.NorthernIreland))
                {
                    if (easterMonday >= startDate.Date && easterMonday <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Easter Monday", easterMonday);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                        result.Add(specialDayItem);
                    }
                }

                if (hSets.Contains(ePublicHolidaySet.England) || hSets.Contains(ePublicHolidaySet.Wales) || hSets.Contains(ePublicHolidaySet.Scotland) || hSets.Contains(ePublicHolidaySet.Ireland) || hSets.Contains(ePublicHolidaySet.NorthernIreland))
                {
                    // Easter Day is a Sunday; it is still listed and carries all five regions.
                    if (easterDate >= startDate.Date && easterDate <= endDate.Date)
                    {
                        SpecialDayItem specialDayItem = new SpecialDayItem("Easter Day", easterDate);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.England);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Wales);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Ireland);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.NorthernIreland);
                        specialDayItem.IncludedCountries.Add(ePublicHolidaySet.Scotland);
                        result.Add(specialDayItem);
                    }
                }
            }

            // The result is empty when no holiday falls in the range. It is also empty when
            // endDate is in an earlier year than startDate, because the year loop then never runs.
            return result;
        }
    }
}
