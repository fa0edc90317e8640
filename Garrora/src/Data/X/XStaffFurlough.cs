/*
 * Builds one report row per staff furlough, read from the table registered for TStaffFurlough and
 * joined to the contact and to its classification links. A furlough covers a start and end date
 * plus one flag per weekday, and LoadDataSpecific fills these from a reader row. The derived
 * columns work from those fields: Duration counts calendar days inclusively, and DurationText
 * splits that count into weeks and days. FirstFurloughDay and LastFurloughDay walk inward from
 * either end of the range until they reach a flagged weekday, using FurloughedOnThisDay to test
 * each date.
 */
using System;
using System.ComponentModel;

namespace Garrora.Data.X
{
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XStaffFurlough>))]
    public class XStaffFurlough : XBase
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                // Reuses the table name from the metadata of TStaffFurlough, so these rows come
                // from that type's table.
                return TConst.ObjectMetadata[typeof(TStaffFurlough)].DatabaseTable;
            }
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            return new Garrora.Search.TStaffFurloughSearch();
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|StaffFurlough|ID";
            }
        }

        public override System.Collections.IList RunReport(Garrora.ReportClasses.TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, System.Collections.Generic.IEnumerable<int> siteGroupings)
        {
            // Forwards to the generic base runner so that each result row is built as an
            // XStaffFurlough.
            return RunReport<XStaffFurlough>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        // Only dependent on persisted properties
        [GarroraReportOptions(true, true, "Duration")]
        [XPropertyDependency("this", nameof(Duration))]
        public string DurationText 
        {
            get 
            {
                // Duration always holds whole days, so the remainder is exact. For example, 10
                // days gives weeks = 1 and days = 3.
                int weeks = Convert.ToInt32(Math.Floor(Duration.TotalDays / 7d));
                int days = Convert.ToInt32(Duration.TotalDays % 7d);

                // A zero remainder drops the day part, so 14 days reads "2 weeks". Weeks can be
                // zero: 3 days reads "0 weeks", then MULTIPLE_SEPARATOR, then "3 days".
                if (days == 0)
                {
                    return weeks.ToString() + (weeks == 1 ? " week" : " weeks");
                }
                else
                {
                    return weeks.ToString() + (weeks == 1 ? " week" : " weeks") + MULTIPLE_SEPARATOR + days.ToString() + (days == 1 ? " day" : " days");
                }
            }
        }

        /// <summary>
        /// Returns the flag that matches the given day; a day not matched by the tests above, which
        /// leaves only Sunday, returns the sunday flag.
        /// </summary>
        public static bool FurloughedOnThisDay(bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday, DayOfWeek day)
        {
            if (day == DayOfWeek.Monday)
            {
                return monday;
            }
            else if (day == DayOfWeek.Tuesday)
            {
                return tuesday;
            }
            else if (day == DayOfWeek.Wednesday)
            {
                return wednesday;
            }
            else if (day == DayOfWeek.Thursday)
            {
                return thursday;
            }
            else if (day == DayOfWeek.Friday)
            {
                return friday;
            }
            else if (day == DayOfWeek.Saturday)
            {
                return saturday;
            }

            return sunday;
        }

        [GarroraReportOptions(true, false, "First Furlough Day")]
        [XPropertyDependency("this", nameof(StartDate), nameof(EndDate), nameof(Monday), nameof(Tuesday), nameof(Wednesday), nameof(Thursday), nameof(Friday), nameof(Saturday), nameof(Sunday))]
        public DateTime? FirstFurloughDay
        {
            get
            {
                // With no weekday flagged there is no furlough day to find, so the result is null.
                if ((Monday == false) && (Tuesday == false) && (Wednesday == false) && (Thursday == false) && (Friday == false) && (Saturday == false) && (Sunday == false))
                {
                    return null;
                }
                else
                {
                    // Steps forward one day at a time from the start date until it reaches a
                    // flagged weekday, bounded by EndDate. For example, a Wednesday start with
                    // only Friday flagged returns the Friday two days later.
                    DateTime currentDay = StartDate.Date;

                    while (!FurloughedOnThisDay(Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday, currentDay.DayOfWeek) && (currentDay <= EndDate.Date))
                    {
                        currentDay = currentDay.AddDays(1);

                    }

                    return currentDay;
                }
            }
        }

        [GarroraReportOptions(true, false, "Last Furlough Day")]
        [XPropertyDependency("this", nameof(StartDate), nameof(EndDate), nameof(Monday), nameof(Tuesday), nameof(Wednesday), nameof(Thursday), nameof(Friday), nameof(Saturday), nameof(Sunday))]
        public DateTime? LastFurloughDay
        {
            get
            {
                if ((Monday == false) && (Tuesday == false) && (Wednesday == false) && (Thursday == false) && (Friday == false) && (Saturday == false) && (Sunday == false))
                {
                    return null;
                }
                else
                {
                    // Mirror of FirstFurloughDay: it steps backward from the end date, bounded by
                    // StartDate. For example, a Sunday end with only Friday flagged returns the
                    // Friday two days earlier.
                    DateTime currentDay = EndDate.Date;

                    while (!FurloughedOnThisDay(Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday, currentDay.DayOfWeek) && (currentDay >= StartDate.Date))
                    {
                        currentDay = currentDay.AddDays(-1);

                    }

                    return currentDay;

                }
            }
        }

        [XPropertyDependency("this", nameof(StartDate), nameof(EndDate))]
        public TimeSpan Duration
        {
            get
            {
                // Counts both ends by adding a day after the end date, and .Date drops any time of
                // day. The same start and end date give 1 day, and Monday to the following Sunday
                // gives 7.
                return (EndDate.Date.AddDays(1) - StartDate.Date);
            }
        }

        [GarroraReportOptions(true, true, "Start Date")]
        [XField("StartDate")]
        public System.DateTime StartDate { get; private set; }

        [GarroraReportOptions(true, true, "End Date")]
        [XField("EndDate")]
        public System.DateTime EndDate { get; private set; }

        [GarroraReportOptions(true, true, "Ref")]
        [XField("Ref")]
        public string Ref { get; private set; }

        [GarroraReportOptions(true, false, "Furloughed Monday")]
        [XField("Monday")]
        public bool Monday { get; private set; }

        [GarroraReportOptions(true, false, "Furloughed Tuesday")]
        [XField("Tuesday")]
        public bool Tuesday { get; private set; }

        [GarroraReportOptions(true, false, "Furloughed Wednesday")]
        [XField("Wednesday")]
        public bool Wednesday { get; private set; }

        [GarroraReportOptions(true, false, "Furloughed Thursday")]
        [XField("Thursday")]
        public bool Thursday { get; private set; }

        [GarroraReportOptions(true, false, "Furloughed Friday")]
        [XField("Friday")]
        public bool Friday { get; private set; }

        [GarroraReportOptions(true, false, "Furloughed Saturday")]
        [XField("Saturday")]
        public bool Saturday { get; private set; }

        [GarroraReportOptions(true, false, "Furloughed Sunday")]
        [XField("Sunday")]
        public bool Sunday { get; private set; }

        // Dependent on persisted properties in Contact object
        [GarroraReportOptions(true, true, "Staff Member")]
        [XPropertyDependency("Contact", "FullName")]
        public string ContactName 
        {
            get
            {
                // Contact is set only when the join in BuildResultSpecific found one; otherwise
                // the column shows an empty string.
                if (Contact != null)
                {
                    return Contact.FullName;
                }

                return "";
            }
        }

        [XForeignKey(nameof(Contact), "ID", "ContactID", eXReadOption.NONE_UseWithCare)]
        public XContact Contact { get; private set; }
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Classification links are read so that the type description provider on this class
            // can expose them. The contact's join reads deleted contacts too.
            ReadList<XStaffFurlough, XClassificationLink>(path, stuff, "ClassificationLinks");
            ReadSingleton<XStaffFurlough, XContact>(path, stuff, "Contact");
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, System.Collections.Generic.List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // Each case copies one persisted column; field names not listed here are ignored
                // and their properties keep their defaults.
                switch (fi.FieldName)
                {
                    case "StartDate":
                        {
                            StartDate = XAssignValue(StartDate, dr[fi.Ordinal]);
                            break;
                        }

                    case "EndDate":
                        {
                            EndDate = XAssignValue(EndDate, dr[fi.Ordinal]);
                            break;
                        }

                    case "Ref":
                        {
                            Ref = XAssignValue(Ref, dr[fi.Ordinal]);
                            break;
                        }

                    case "Monday":
                        {
                            Monday = XAssignValue(Monday, dr[fi.Ordinal]);
                            break;
                        }

                    case "Tuesday":
                        {
                            Tuesday = XAssignValue(Tuesday, dr[fi.Ordinal]);
                            break;
                        }

                    case "Wednesday":
                        {
                            Wednesday = XAssignValue(Wednesday, dr[fi.Ordinal]);
                            break;
                        }

                    case "Thursday":
                        {
                            Thursday = XAssignValue(Thursday, dr[fi.Ordinal]);
                            break;
                        }

                    case "Friday":
                        {
                            Friday = XAssignValue(Friday, dr[fi.Ordinal]);
                            break;
                        }

                    case "Saturday":
                        {
                            Saturday = XAssignValue(Saturday, dr[fi.Ordinal]);
                            break;
                        }

                    case "Sunday":
                        {
                            Sunday = XAssignValue(Sunday, dr[fi.Ordinal]);
                            break;
                        }
                }
            }
        }
    }
}
