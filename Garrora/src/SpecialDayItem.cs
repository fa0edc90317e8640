using System;
using System.Collections.Generic;

namespace Garrora
{
    /// <summary>
    /// CCode stays NONE for general special days; only the holiday constructor sets it.
    /// </summary>
    public class SpecialDayItem
    {
        public string Description;
        public DateTime Date;
        public ePublicHolidaySet CCode = ePublicHolidaySet.NONE;
        /// <summary>
        /// Starts empty in both constructors and is filled by callers.
        /// </summary>
        public List<ePublicHolidaySet> IncludedCountries = new List<ePublicHolidaySet>();

        /// <summary>
        /// For general use, a special day
        /// </summary>
        /// <param name="description">Description of special day</param>
        /// <param name="date">The date of the special day</param>
        public SpecialDayItem(string description, DateTime date)
        {
            this.Date = date;
            this.Description = description;
        }

        /// <summary>
        /// Use for public holidays for a country code
        /// </summary>
        /// <param name="description">The description of the country</param>
        /// <param name="date">The date of the holiday</param>
        /// <param name="phs">The public holiday set</param>
        public SpecialDayItem(string description, DateTime date, ePublicHolidaySet phs)
        {
            this.Date = date;
            this.Description = description;
            this.CCode = phs;
        }
    }
}
