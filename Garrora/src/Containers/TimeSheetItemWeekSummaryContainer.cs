/*
 * Builds, for one engineer and the seven days that start at a given Monday date, a list of summary
 * rows. Each row holds one activity type (job, travel, absence, holiday, non-work, lunch, bank
 * holiday or outside working hours) and the time sheet items of that type, and turns them into
 * per-day and weekly hour totals for a grid or a printout. BuildForEngineer first makes bank
 * holiday, lunch and optional outside-hours items from the engineer record. It then fetches stored
 * items for a widened date window and routes each one into a row through AddTimeSheetItem or
 * SplitAndAddTimeSheetItem, and last it trims each row's display list to the week. The per-day
 * TotalHours_* getters sum item durations by start date, round them according to
 * Settings.TimeSheets and cache the result behind their *_CACHED flags, and the ForDisplay getters
 * and TotalHours_WEEK read those values. Rows of type TOTAL_FOR_PRINT and DATE_PRINT show
 * caller-supplied strings in their day columns instead of computed figures.
 */
using Garrora.Data;
using Garrora.Email;
using Garrora.Utilities;
using System;
using System.Collections.Generic;

namespace Garrora.Containers
{
    /// <summary>
    /// One row of a weekly time sheet summary: one activity type, the items of that type, and day
    /// and week totals derived from them. All day totals are computed relative to MondayDate, so it
    /// has to be set before any TotalHours_* property is read. Otherwise the default DateTime is
    /// used as the week start and the totals come out empty.
    /// </summary>
    public class TimeSheetItemWeekSummaryContainer
    {
        /// <summary>
        /// Backing field for IncludeInTotal. The constructor sets it to true, and BuildForEngineer
        /// overwrites it from the engineer's pay settings when it creates each row. In this class
        /// it is read only through IncludeInTotal and IncludeInTotal_Text.
        /// </summary>
        private bool _IncludeInTotal;

        /// <summary>
        /// Per-day field group that repeats for every weekday below. DATE_ is the header text
        /// returned for a DATE_PRINT row. PrintTotal is the text returned for a TOTAL_FOR_PRINT
        /// row. _TotalHours is the cached computed total, and the public _CACHED flag tells whether
        /// that cache is valid.
        /// </summary>
        private string DATE_MON;
        private string PrintTotalMON;
        private decimal? _TotalHours_MON;
        /// <summary>
        /// Public so that a caller can set it back to false and force the next TotalHours_MON read
        /// to recompute. While it is true, later changes to TimeSheetItems, MondayDate or the
        /// rounding settings do not show in the Monday figures or in the week total built from
        /// them.
        /// </summary>
        public bool TotalHours_MON_CACHED = false;

        private string DATE_TUE;
        private string PrintTotalTUE;
        private decimal? _TotalHours_TUE;
        public bool TotalHours_TUE_CACHED = false;

        private string DATE_WED;
        private string PrintTotalWED;
        private decimal? _TotalHours_WED;
        public bool TotalHours_WED_CACHED = false;

        private string DATE_THU;
        private string PrintTotalTHU;
        private decimal? _TotalHours_THU;
        public bool TotalHours_THU_CACHED = false;

        private string DATE_FRI;
        private string PrintTotalFRI;
        private decimal? _TotalHours_FRI;
        public bool TotalHours_FRI_CACHED = false;

        private string DATE_SAT;
        private string PrintTotalSAT;
        private decimal? _TotalHours_SAT;
        public bool TotalHours_SAT_CACHED = false;

        private string DATE_SUN;
        private string PrintTotalSUN;
        private decimal? _TotalHours_SUN;
        public bool TotalHours_SUN_CACHED = false;

        /// <summary>
        /// Weekly figure returned by TotalHours_WEEK_ForDisplay for a TOTAL_FOR_PRINT row. The week
        /// column has no DATE_ field, so a DATE_PRINT row gets a computed week total instead.
        /// </summary>
        private string PrintTotalWEEK;

        /// <summary>
        /// A new row is included in totals by default and has an empty item list, while
        /// TimeSheetItemsFilteredForDisplay stays null until BuildForEngineer assigns it. The zero
        /// day totals set here are never returned as they stand, because each TotalHours_* getter
        /// recomputes while its CACHED flag is still false.
        /// </summary>
        public TimeSheetItemWeekSummaryContainer()
        {
            _IncludeInTotal = true;

            _TotalHours_MON = 0;
            _TotalHours_TUE = 0;
            _TotalHours_WED = 0;
            _TotalHours_THU = 0;
            _TotalHours_FRI = 0;
            _TotalHours_SAT = 0;
            _TotalHours_SUN = 0;

            TimeSheetItems = new List<TimeSheetItemContainer>();
        }

        /// <summary>
        /// Overload that adds no outside-working-hours items and passes bankHolidayAllDay as false
        /// to the bank holiday records.
        /// </summary>
        public static List<TimeSheetItemWeekSummaryContainer> BuildForEngineer(int engineerID, DateTime mondayDate, bool chopItemsAroundMidnight)
        {
            return BuildForEngineer(engineerID, mondayDate, chopItemsAroundMidnight, false, false);
        }

        /// <summary>
        /// Returns at most one row per activity type, because every path finds an existing row of
        /// the type before it creates one. Rows keep the order in which they were created: bank
        /// holiday, outside hours (when requested), lunch, then the other types as their first item
        /// is met. Only rows with at least one item overlapping the week are returned.
        /// chopItemsAroundMidnight decides whether job, travel and non-work items that cross
        /// midnight are cut into per-day pieces.
        /// </summary>
        public static List<TimeSheetItemWeekSummaryContainer> BuildForEngineer(int engineerID, DateTime mondayDate, bool chopItemsAroundMidnight, bool addNOTWORKINGItems, bool bankHolidayAllDay)
        {
            List<TimeSheetItemWeekSummaryContainer> returnList = new List<TimeSheetItemWeekSummaryContainer>();

            // Stays null when the engineer record is not found. Every later use outside the try
            // block checks for null, and in that case job, travel, absence and vacation rows
            // default to being included in totals.
            TContact engineer = null;

            try
            {
                // If this throws RecordNotFoundException, the rest of the try block is skipped. No
                // bank holiday, lunch or outside-hours rows are produced, but the stored items are
                // still fetched and grouped below.
                engineer = new TContact(engineerID, TContact.eReadOptions.Archived);


                //Build bank / public holidays container...
                TimeSheetItemWeekSummaryContainer bankHolidayContainer = null;

                // The bank holiday row is included in totals only when the engineer has
                // PaidBankHoliday set.
                bankHolidayContainer = new TimeSheetItemWeekSummaryContainer();
                bankHolidayContainer.MondayDate = mondayDate;
                bankHolidayContainer.ActivityType = eActivityType.BankHoliday;
                bankHolidayContainer.IncludeInTotal = engineer.PaidBankHoliday;
                // Special days are asked for the Monday through Monday+6 range. A holiday makes an
                // item only when its weekday is one the engineer's Works* flags mark as worked.
                // For example, a Saturday holiday for someone who does not work Saturdays adds
                // nothing and leaves Saturday treated as a normal day off.
                foreach (SpecialDayItem specialDay in SpecialDays.GetFixedList(mondayDate, mondayDate.AddDays(6)))
                {
                    bool holidayIsOnWorkingDay = false;
                    if (specialDay.Date.DayOfWeek == DayOfWeek.Monday && engineer.WorksMonday) holidayIsOnWorkingDay = true;
                    else if (specialDay.Date.DayOfWeek == DayOfWeek.Tuesday && engineer.WorksTuesday) holidayIsOnWorkingDay = true;
                    else if (specialDay.Date.DayOfWeek == DayOfWeek.Wednesday && engineer.WorksWednesday) holidayIsOnWorkingDay = true;
                    else if (specialDay.Date.DayOfWeek == DayOfWeek.Thursday && engineer.WorksThursday) holidayIsOnWorkingDay = true;
                    else if (specialDay.Date.DayOfWeek == DayOfWeek.Friday && engineer.WorksFriday) holidayIsOnWorkingDay = true;
                    else if (specialDay.Date.DayOfWeek == DayOfWeek.Saturday && engineer.WorksSaturday) holidayIsOnWorkingDay = true;
                    else if (specialDay.Date.DayOfWeek == DayOfWeek.Sunday && engineer.WorksSunday) holidayIsOnWorkingDay = true;

                    if (holidayIsOnWorkingDay)
                    {
                        // Each holiday item wraps its own clone of the engineer record. The clone
                        // carries the holiday date, the all-day flag passed in and the BankHoliday
                        // timesheet context, which is what makes the item stand for a holiday and
                        // not for the engineer.
                        TContact bankHolidayRecord = engineer.Clone();
                        bankHolidayRecord.BankHolidayDate = specialDay.Date;
                        bankHolidayRecord.BankHolidayAllDay = bankHolidayAllDay;

                        bankHolidayRecord.timeSheetContext = TContact.eTimesheetContext.BankHoliday;

                        bankHolidayContainer.TimeSheetItems.Add(new TimeSheetItemContainer(bankHolidayRecord));
                    }
                }

                // An empty bank holiday row is not added. It is still used by the day loop below
                // to detect holiday dates.
                if (bankHolidayContainer.TimeSheetItems.Count > 0) returnList.Add(bankHolidayContainer);


                //Build lunch container...
                bool showLunchItem = ((engineer.LunchEndTime.TimeOfDay - engineer.LunchStartTime.TimeOfDay).Ticks > 0);


                TimeSheetItemWeekSummaryContainer lunchContainer = new TimeSheetItemWeekSummaryContainer();
                lunchContainer.MondayDate = mondayDate;
                lunchContainer.ActivityType = eActivityType.Lunch;
                lunchContainer.IncludeInTotal = engineer.PaidLunch;

                // Outside-hours time is never counted in totals. The row is added to the list
                // before it is filled, and the items appended in the loop below still reach it
                // because the list holds the same row object.
                var outsideHoursContainer = new TimeSheetItemWeekSummaryContainer();
                outsideHoursContainer.MondayDate = mondayDate;
                outsideHoursContainer.ActivityType = eActivityType.OutsideWorkingHours;

                outsideHoursContainer.IncludeInTotal = false;

                if (addNOTWORKINGItems)
                    returnList.Add(outsideHoursContainer);

                // Walks the seven calendar days of the week at midnight, whatever time of day
                // mondayDate carries.
                for (DateTime d = mondayDate.Date; d <= mondayDate.Date.AddDays(6); d = d.AddDays(1))
                {
                    // A day counts as worked only when no bank holiday item starts on it and the
                    // engineer's Works* flag for that weekday is set. Both conditions are checked
                    // in the test just below.
                    bool dayIsWorkingDay = true;

                    if (bankHolidayContainer != null)
                    {
                        // Matches bank holiday items by the date of their StartTime. This relies
                        // on the container giving a bank holiday record a StartTime on the holiday
                        // date.
                        dayIsWorkingDay = (bankHolidayContainer.TimeSheetItems.Find(o => o.StartTime.Value.Date == d.Date)) == null;
                    }


                    //Need to add lunch item for each day where enginner is at work...
                    if (dayIsWorkingDay && ((d.DayOfWeek == DayOfWeek.Monday && engineer.WorksMonday) || (d.DayOfWeek == DayOfWeek.Tuesday && engineer.WorksTuesday) || (d.DayOfWeek == DayOfWeek.Wednesday && engineer.WorksWednesday) || (d.DayOfWeek == DayOfWeek.Thursday && engineer.WorksThursday) || (d.DayOfWeek == DayOfWeek.Friday && engineer.WorksFriday) || (d.DayOfWeek == DayOfWeek.Saturday && engineer.WorksSaturday) || (d.DayOfWeek == DayOfWeek.Sunday && engineer.WorksSunday)))
                    {
                        // One lunch item per worked, non-holiday day, made from a clone of the
                        // engineer with LunchDate set to that day. The lunch times themselves come
                        // from the engineer record through the container.
                        if (showLunchItem)
                        {
                            TContact lunchRecord = engineer.Clone();
                            lunchRecord.LunchDate = d;
                            lunchContainer.TimeSheetItems.Add(new TimeSheetItemContainer(lunchRecord));
                        }

                        if (addNOTWORKINGItems)
                        {
                            //Need to add non working item for morning...
                            TContact outsideHoursFIRST = engineer.Clone();
                            // The morning piece runs from midnight to the engineer's work start
                            // time of day. For example, with work hours of 08:30 to 17:00 it
                            // covers 00:00 to 08:30.
                            outsideHoursFIRST.OutsideWorkHoursStart = d.Date;
                            outsideHoursFIRST.OutsideWorkHoursEnd = d.Date.AddTicks(engineer.WorkStartTime.TimeOfDay.Ticks);

                            outsideHoursContainer.TimeSheetItems.Add(new TimeSheetItemContainer(outsideHoursFIRST));


                            //Need to add non working item for afternoon...
                            TContact outsideHoursSECOND = engineer.Clone();
                            // The evening piece runs from the work end time of day to the next
                            // midnight. With an end of 17:00 it covers 17:00 to 24:00, which is
                            // stored as 00:00 on the following date.
                            outsideHoursSECOND.OutsideWorkHoursStart = d.Date.AddTicks(engineer.WorkEndTime.TimeOfDay.Ticks);
                            outsideHoursSECOND.OutsideWorkHoursEnd = d.Date.AddDays(1);

                            outsideHoursContainer.TimeSheetItems.Add(new TimeSheetItemContainer(outsideHoursSECOND));
                        }
                    }
                    else
                    {
                        //If it's not a working day, just add a NONWORKING item for the whole day...
                        if (addNOTWORKINGItems)
                        {
                            // Holidays and days the engineer does not work get a single
                            // outside-hours item that spans midnight to midnight.
                            TContact outsideHoursFIRST = engineer.Clone();
                            outsideHoursFIRST.OutsideWorkHoursStart = d.Date;
                            outsideHoursFIRST.OutsideWorkHoursEnd = d.Date.AddDays(1);

                            outsideHoursContainer.TimeSheetItems.Add(new TimeSheetItemContainer(outsideHoursFIRST));
                        }
                    }
                }

                // The lunch row is added only after the loop and only if any day produced a lunch
                // item, so it follows the outside-hours row in the result.
                if (lunchContainer.TimeSheetItems.Count > 0) returnList.Add(lunchContainer);
            }
            catch (Core.Exceptions.RecordNotFoundException)
            {
            }


            //Now actually go and get the items...
            DateTime sd = mondayDate.AddDays(-2); //Get an extra two days at start and end, as these conditions sometimes split an item into multiple days (e.g. a job item which overlaps midnight)
            // The fetch window starts two days before mondayDate, at mondayDate's own time of day
            // because .Date is not applied there. It ends at 23:59 on mondayDate+8, the Tuesday
            // after the week, and the 59 seconds added at the call below take the end to 23:59:59.
            DateTime ed = mondayDate.Date.AddDays(8).AddHours(23).AddMinutes(59);

            // Only items whose Contact is set and whose ID matches the engineer are kept. Base
            // object types other than the four handled below are ignored.
            foreach (TimeSheetItemContainer item in TimeSheetItemContainer.GetList(sd, ed.AddSeconds(59)).FindAll(o => (o.Contact != null && o.Contact.ID == engineerID)))
            {
                if (item.BaseObject is TJobItem)
                {
                    // Without an engineer record, jobs and job travel are treated as paid.
                    bool jobsArePaidForEngineer = true;
                    bool jobTravelIsPaidForEngineer = true;
                    if (engineer != null)
                    {
                        jobsArePaidForEngineer = engineer.PaidJobs;
                        jobTravelIsPaidForEngineer = engineer.PaidJobTravelTime;
                    }

                    // The job part is always added before its travel, so a JobItem row is always
                    // created with the PaidJobs flag. This holds even when CombineTravelWithJob
                    // later sends travel into that same row.
                    SplitAndAddTimeSheetItem(item, returnList, eActivityType.JobItem, mondayDate, chopItemsAroundMidnight, jobsArePaidForEngineer);

                    //Some job items do not have any travel time (e.g. job items on behalf of other engineers)...
                    if (((TJobItem)item.BaseObject).OutwardTravelStartTime.TimeOfDay.Ticks <= 0 && ((TJobItem)item.BaseObject).OutwardTravelEndTime.TimeOfDay.Ticks <= 0 && ((TJobItem)item.BaseObject).ReturnTravelStartTime.TimeOfDay.Ticks <= 0 && ((TJobItem)item.BaseObject).ReturnTravelEndTime.TimeOfDay.Ticks <= 0)
                    {
                        //No further processing using the timing data - see if we can find a total travel time value...
                        if (((TJobItem)item.BaseObject).TravelTimeDecimal > 0)
                        {
                            // The enclosing test treats travel as missing only when all four
                            // travel times sit exactly at midnight, since TimeOfDay ticks are
                            // never negative. The fallback then uses TravelTimeDecimal as a gate
                            // but takes the minutes from the hour and minute of
                            // TravelTimeDateTime, so any seconds are dropped.
                            int travelMinutes = ((((TJobItem)item.BaseObject).TravelTimeDateTime.Hour * 60) + ((TJobItem)item.BaseObject).TravelTimeDateTime.Minute);

                            // Convert.ToInt32 on a float rounds to the nearest integer with ties
                            // going to the even number. For example, 45 minutes gives 22.5, which
                            // rounds to 22 before and leaves 23 after, while 35 minutes gives
                            // 17.5, which rounds to 18 before and leaves 17 after.
                            int amountOfMinutesTravelToBeDoneBefore = Convert.ToInt32((float) travelMinutes / 2);
                            int amountOfMinutesTravelToBeDoneAfter = travelMinutes - amountOfMinutesTravelToBeDoneBefore;

                            //Fallback - split the travel evenly either side of timing...
                            DateTime tsiOutwardTravelStartTime = ((TJobItem)item.BaseObject).StartTime_ForTimeSheets.AddMinutes(-amountOfMinutesTravelToBeDoneBefore);
                            // Outward travel is placed to end exactly when the job's time sheet
                            // start begins. With a 09:00 start and 22 minutes before, it runs from
                            // 08:38 to 09:00.
                            DateTime tsiOutwardTravelEndTime = ((TJobItem)item.BaseObject).StartTime_ForTimeSheets;

                            DateTime tsiReturnTravelStartTime = ((TJobItem)item.BaseObject).EndTime_ForTimeSheets;
                            // Return travel starts exactly at the job's time sheet end and lasts
                            // the remaining minutes, for example 17:00 to 17:23 for 23 minutes.
                            DateTime tsiReturnTravelEndTime = ((TJobItem)item.BaseObject).EndTime_ForTimeSheets.AddMinutes(amountOfMinutesTravelToBeDoneAfter);


                            //OUTWARD...
                            eActivityType activityToUse;
                            // Precedence of settings: CombineTravelWithJob puts travel in the Job
                            // row, otherwise SplitOutwardAndReturnTravel gives separate outward
                            // and return rows, and otherwise both directions share one Job Travel
                            // row.
                            if (Settings.TimeSheets.CombineTravelWithJob)
                            {
                                activityToUse = eActivityType.JobItem;
                            }
                            else if (Settings.TimeSheets.SplitOutwardAndReturnTravel)
                            {
                                activityToUse = eActivityType.JobItemOutwardTravel;
                            }
                            else
                            {
                                activityToUse = eActivityType.JobItemTravel;
                            }

                            // Context is set before the custom times because
                            // SplitAndAddTimeSheetItem reads the Context when it chops travel
                            // around midnight, to choose between the outward and the return time
                            // setter.
                            TimeSheetItemContainer itemOutward = item.Clone();
                            itemOutward.Context = TimeSheetItemContainer.eContext.JobItemOutwardTravel;
                            itemOutward.SetCustomOutwardTravelTimes(tsiOutwardTravelStartTime, tsiOutwardTravelEndTime);

                            // Travel uses the travel pay flag, which decides IncludeInTotal only
                            // when this call creates the travel row.
                            SplitAndAddTimeSheetItem(itemOutward, returnList, activityToUse, mondayDate, chopItemsAroundMidnight, jobTravelIsPaidForEngineer);


                            //RETURN...
                            if (Settings.TimeSheets.CombineTravelWithJob)
                            {
                                activityToUse = eActivityType.JobItem;
                            }
                            else if (Settings.TimeSheets.SplitOutwardAndReturnTravel)
                            {
                                activityToUse = eActivityType.JobItemReturnTravel;
                            }
                            else
                            {
                                activityToUse = eActivityType.JobItemTravel;
                            }

                            // Mirrors the outward leg, with the return context and times and the
                            // return-specific activity when outward and return are split.
                            TimeSheetItemContainer itemReturn = item.Clone();
                            itemReturn.Context = TimeSheetItemContainer.eContext.JobItemReturnTravel;
                            itemReturn.SetCustomReturnTravelTimes(tsiReturnTravelStartTime, tsiReturnTravelEndTime);

                            SplitAndAddTimeSheetItem(itemReturn, returnList, activityToUse, mondayDate, chopItemsAroundMidnight, jobTravelIsPaidForEngineer);
                        }
                    }
                    else
                    {
                        //If there IS travel end and start timing data for the item... Check each part for detail & process accordingly...
                        if ((((TJobItem)item.BaseObject).OutwardTravelEndTime.TimeOfDay - ((TJobItem)item.BaseObject).OutwardTravelStartTime.TimeOfDay).Ticks != 0)
                        {
                            //Outward travel item...
                            //-----------------------------

                            eActivityType activityToUse;
                            if (Settings.TimeSheets.CombineTravelWithJob)
                            {
                                activityToUse = eActivityType.JobItem;
                            }
                            else if (Settings.TimeSheets.SplitOutwardAndReturnTravel)
                            {
                                activityToUse = eActivityType.JobItemOutwardTravel;
                            }
                            else
                            {
                                activityToUse = eActivityType.JobItemTravel;
                            }

                            // When real timing data exists, the clone gets only the Context and no
                            // custom times. Its travel times are left to the container to derive
                            // from the job item.
                            TimeSheetItemContainer itemTraving = item.Clone();
                            itemTraving.Context = TimeSheetItemContainer.eContext.JobItemOutwardTravel;

                            SplitAndAddTimeSheetItem(itemTraving, returnList, activityToUse, mondayDate, chopItemsAroundMidnight, jobTravelIsPaidForEngineer);
                        }

                        // Checked separately from the outward leg, so a job can add both legs, one
                        // leg or none. A leg counts as present when its start and end times of day
                        // differ.
                        if ((((TJobItem)item.BaseObject).ReturnTravelEndTime.TimeOfDay - ((TJobItem)item.BaseObject).ReturnTravelStartTime.TimeOfDay).Ticks != 0)
                        {
                            //Return travel item...
                            //-----------------------------

                            eActivityType activityToUse;
                            if (Settings.TimeSheets.CombineTravelWithJob)
                            {
                                activityToUse = eActivityType.JobItem;
                            }
                            else if (Settings.TimeSheets.SplitOutwardAndReturnTravel)
                            {
                                activityToUse = eActivityType.JobItemReturnTravel;
                            }
                            else
                            {
                                activityToUse = eActivityType.JobItemTravel;
                            }

                            TimeSheetItemContainer itemTraving = item.Clone();
                            itemTraving.Context = TimeSheetItemContainer.eContext.JobItemReturnTravel;

                            SplitAndAddTimeSheetItem(itemTraving, returnList, activityToUse, mondayDate, chopItemsAroundMidnight, jobTravelIsPaidForEngineer);
                        }

                    }
                }
                else if (item.BaseObject is TStaffAbsent)
                {
                    // Absences go into a single Absent row unless the authorised/unauthorised
                    // split is on.
                    eActivityType activityToUse = eActivityType.Absent;


                    if (Settings.TimeSheets.SplitAuthorisedNonAuthorisedAbsent)
                    {
                        if (((TStaffAbsent)item.BaseObject).AbsentType == TStaffAbsent.eAbsentType.Authorised) activityToUse = eActivityType.AbsentAuthorised;
                        else activityToUse = eActivityType.AbsentUnauthorised;
                    }

                    // Absence items are added whole. They are never cut at midnight, whatever
                    // chopItemsAroundMidnight says, and the row is found or created inline in the
                    // same way AddTimeSheetItem does it.
                    TimeSheetItemWeekSummaryContainer tsiWeekSummary = returnList.Find(o => o.ActivityType == activityToUse);

                    if (tsiWeekSummary == null)
                    {
                        tsiWeekSummary = new TimeSheetItemWeekSummaryContainer();
                        tsiWeekSummary.MondayDate = mondayDate;
                        tsiWeekSummary.ActivityType = activityToUse;


                        // Absence rows are included in totals by default. The engineer's
                        // authorised or unauthorised pay flag replaces that only when there is an
                        // engineer record and the split setting is on. With the split off, a
                        // single Absent row is always included.
                        bool paidByDefault = true;
                        if (engineer != null && Settings.TimeSheets.SplitAuthorisedNonAuthorisedAbsent)
                        {
                            if (((TStaffAbsent)item.BaseObject).AbsentType == TStaffAbsent.eAbsentType.Authorised) paidByDefault = engineer.PaidAbsentAuthorised;
                            else paidByDefault = engineer.PaidAbsentUnauthorised;
                        }

                        // Set only when the row is created, so the first absence of each type
                        // fixes the flag for that row.
                        tsiWeekSummary.IncludeInTotal = paidByDefault;

                        returnList.Add(tsiWeekSummary);
                    }

                    tsiWeekSummary.TimeSheetItems.Add(item);
                }
                else if (item.BaseObject is TStaffVacation)
                {
                    // Vacation items are also added whole without midnight splitting. The row is
                    // included in totals when the engineer has PaidHoliday set, or by default when
                    // no engineer record was found.
                    TimeSheetItemWeekSummaryContainer tsiWeekSummary = returnList.Find(o => o.ActivityType == eActivityType.Vacation);

                    if (tsiWeekSummary == null)
                    {
                        tsiWeekSummary = new TimeSheetItemWeekSummaryContainer();
                        tsiWeekSummary.MondayDate = mondayDate;
                        tsiWeekSummary.ActivityType = eActivityType.Vacation;


                        bool paidByDefault = true;
                        if (engineer != null)
                        {
                            paidByDefault = engineer.PaidHoliday;
                        }

                        tsiWeekSummary.IncludeInTotal = paidByDefault;


                        returnList.Add(tsiWeekSummary);
                    }

                    tsiWeekSummary.TimeSheetItems.Add(item);
                }
                else if (item.BaseObject is TNonWorkTime)
                {
                    // paid matters only when SplitPaidNonPaidNonWork is on. With it off, every
                    // non-work item goes into a NonWork row.
                    eActivityType activityToUse = eActivityType.NonWork;
                    bool paid = true;

                    if (Settings.TimeSheets.SplitPaidNonPaidNonWork)
                    {
                        if (engineer != null)
                        {
                            // When there is an engineer, a non-work type counts as unpaid unless a
                            // contact link for that NonWorkTypeID exists and has Paid set. When
                            // there is no engineer, the item is treated as paid.
                            paid = false;
                            TNonWorkTypeContactLink link = engineer.NonWorkTypeContactLinks.Find((o) =>
                            {
                                return o.NonWorkTypeID == ((TNonWorkTime)item.BaseObject).NonWorkTypeID;
                            });

                            if (link != null)
                            {
                                paid = link.Paid;
                            }
                        }

                        if (paid)
                        {
                            activityToUse = eActivityType.NonWorkPaid;
                        }
                        else
                        {
                            activityToUse = eActivityType.NonWorkUnPaid;
                        }
                    }

                    // includeByDefault is true only when the split setting is on and the item is
                    // paid. With the split off, the NonWork row is excluded from totals. With it
                    // on, NonWorkPaid is included and NonWorkUnPaid is excluded.
                    SplitAndAddTimeSheetItem(item, returnList, activityToUse, mondayDate, chopItemsAroundMidnight, (Settings.TimeSheets.SplitPaidNonPaidNonWork && paid));
                }
            }


            //Set collections to nothing if no items are available - make sure that only week days around the selected week get to display...
            foreach (TimeSheetItemWeekSummaryContainer w in returnList)
            {
                // The display list is a copy, so the removals below leave TimeSheetItems complete,
                // including items from the extra days fetched around the week. The day totals
                // still use TimeSheetItems but only for dates inside the week.
                List<TimeSheetItemContainer> itemsForDate = new List<TimeSheetItemContainer>(w.TimeSheetItems);
                w.TimeSheetItemsFilteredForDisplay = itemsForDate;
                // Drops items that end before the Monday's midnight and items that start at or
                // after the next Monday's midnight. An item with a null StartTime or EndTime
                // survives these tests, because a lifted comparison with null is false.
                w.TimeSheetItemsFilteredForDisplay.RemoveAll(o => o.EndTime < mondayDate.Date);
                w.TimeSheetItemsFilteredForDisplay.RemoveAll(o => o.StartTime >= mondayDate.Date.AddDays(7));
            }

            // Rows whose items all fall outside the week are left out of the result, including
            // bank holiday, lunch and outside-hours rows.
            return returnList.FindAll(o => o.TimeSheetItemsFilteredForDisplay.Count > 0);
        }

        /// <summary>
        /// Appends an item to the row for its activity type and creates the row when none exists
        /// yet.
        /// </summary>
        private static void AddTimeSheetItem(TimeSheetItemContainer item, List<TimeSheetItemWeekSummaryContainer> weekSummaryItems, eActivityType activity, DateTime mondayDate, bool includeByDefault)
        {
            //Add to WEEKS COLLECTIONS - LOOK FOR EXISTING ACTIVITY TYPE (in order to add activity to)...
            TimeSheetItemWeekSummaryContainer tsiWeekSummary = weekSummaryItems.Find(o => o.ActivityType == activity);

            if (tsiWeekSummary == null)
            {   //...activity type doesn't exist yet - create instance &, add to collection...
                tsiWeekSummary = new TimeSheetItemWeekSummaryContainer();
                tsiWeekSummary.MondayDate = mondayDate;
                tsiWeekSummary.ActivityType = activity;
                // includeByDefault takes effect only when the row is created. Later calls for the
                // same activity cannot change IncludeInTotal, so whichever item creates the row
                // decides it.
                tsiWeekSummary.IncludeInTotal = includeByDefault;

                weekSummaryItems.Add(tsiWeekSummary);
            }

            tsiWeekSummary.TimeSheetItems.Add(item);
        }

        /// <summary>
        /// With chopping off, or when an item starts and ends on the same date, the item is added
        /// unchanged. Otherwise it is cut into one piece per calendar date. For example, a job from
        /// 22:00 on one day to 02:00 the next becomes 22:00 to 00:00 and 00:00 to 02:00, and each
        /// piece is added separately to the same activity row.
        /// </summary>
        private static void SplitAndAddTimeSheetItem(TimeSheetItemContainer item, List<TimeSheetItemWeekSummaryContainer> weekSummaryItems, eActivityType activity, DateTime mondayDate, bool chopItemsAroundMidnight, bool includeByDefault)
        {
            // StartTime and EndTime must be non-null here, because .Value throws
            // InvalidOperationException on a null nullable DateTime.
            if (chopItemsAroundMidnight == false || item.StartTime.Value.Date == item.EndTime.Value.Date)
            {
                AddTimeSheetItem(item, weekSummaryItems, activity, mondayDate, includeByDefault);
                return;
            }
            else
            {
                DateTime firstTimeSheetDate = item.StartTime.Value.Date;
                DateTime lastTimeSheetDate = item.EndTime.Value.Date;

                // Inclusive of both end dates. An item that ends exactly at midnight therefore
                // also yields a zero-length piece from 00:00 to 00:00 on its end date.
                for (DateTime d = firstTimeSheetDate; d <= lastTimeSheetDate; d = d.AddDays(1))
                {
                    //Create a clone for each day...
                    TimeSheetItemContainer mySheetClone = new TimeSheetItemContainer(item.BaseObject);
                    mySheetClone.Context = item.Context;


                    // The first piece keeps the original start and ends at the next midnight.
                    if (d == firstTimeSheetDate)
                    {   //First day will end just BEFORE midnight on 1st day...
                        // The setter is chosen by activity. If an activity matched none of the
                        // branches, the piece would get no custom times, but the callers here pass
                        // only job, travel and non-work activities.
                        if (activity == eActivityType.JobItem)
                        {
                            mySheetClone.SetCustomWorkTimes(item.StartTime.Value, new DateTime(d.Year, d.Month, d.Day, 0, 0, 0).AddDays(1));
                        }
                        else if (activity == eActivityType.JobItemOutwardTravel || activity == eActivityType.JobItemReturnTravel || activity == eActivityType.JobItemTravel)
                        {
                            // Travel pieces use the outward setter only for the
                            // JobItemOutwardTravel context. Any other context gets the return
                            // setter.
                            if (item.Context == TimeSheetItemContainer.eContext.JobItemOutwardTravel)
                            {
                                mySheetClone.SetCustomOutwardTravelTimes(item.StartTime.Value, new DateTime(d.Year, d.Month, d.Day, 0, 0, 0).AddDays(1));
                            }
                            else
                            {
                                mySheetClone.SetCustomReturnTravelTimes(item.StartTime.Value, new DateTime(d.Year, d.Month, d.Day, 0, 0, 0).AddDays(1));
                            }
                        }
                        else if (activity == eActivityType.NonWork || activity == eActivityType.NonWorkPaid || activity == eActivityType.NonWorkUnPaid)
                        {
                            mySheetClone.SetCustomNONWorkTimes(item.StartTime.Value, new DateTime(d.Year, d.Month, d.Day, 0, 0, 0).AddDays(1));
                        }
                    }
                    else if (d == lastTimeSheetDate)
                    {   //Last day will start at midnight on NEXT day...
                        // The last piece starts at that date's midnight and keeps the original
                        // end.
                        if (activity == eActivityType.JobItem)
                        {
                            mySheetClone.SetCustomWorkTimes(new DateTime(d.Year, d.Month, d.Day, 0, 0, 0), item.EndTime.Value);
                        }
                        else if (activity == eActivityType.JobItemOutwardTravel || activity == eActivityType.JobItemReturnTravel || activity == eActivityType.JobItemTravel)
                        {
                            if (item.Context == TimeSheetItemContainer.eContext.JobItemOutwardTravel)
                            {
                                mySheetClone.SetCustomOutwardTravelTimes(new DateTime(d.Year, d.Month, d.Day, 0, 0, 0), item.EndTime.Value);
                            }
                            else
                            {
                                mySheetClone.SetCustomReturnTravelTimes(new DateTime(d.Year, d.Month, d.Day, 0, 0, 0), item.EndTime.Value);
                            }
                        }
                        else if (activity == eActivityType.NonWork || activity == eActivityType.NonWorkPaid || activity == eActivityType.NonWorkUnPaid)
                        {
                            mySheetClone.SetCustomNONWorkTimes(new DateTime(d.Year, d.Month, d.Day, 0, 0, 0), item.EndTime.Value);
                        }
                    }
                    else
                    {   //Intermediate days - adjust start & end times to wrap whole day...
                        // Days wholly inside the span get a full midnight-to-midnight piece, for
                        // example the middle day of an item that covers three dates.
                        if (activity == eActivityType.JobItem)
                        {
                            mySheetClone.SetCustomWorkTimes(new DateTime(d.Year, d.Month, d.Day, 0, 0, 0), new DateTime(d.Year, d.Month, d.Day, 0, 0, 0).AddDays(1));
                        }
                        else if (activity == eActivityType.JobItemOutwardTravel || activity == eActivityType.JobItemReturnTravel || activity == eActivityType.JobItemTravel)
                        {
                            if (item.Context == TimeSheetItemContainer.eContext.JobItemOutwardTravel)
                            {
                                mySheetClone.SetCustomOutwardTravelTimes(new DateTime(d.Year, d.Month, d.Day, 0, 0, 0), new DateTime(d.Year, d.Month, d.Day, 0, 0, 0).AddDays(1));
                            }
                            else
                            {
                                mySheetClone.SetCustomReturnTravelTimes(new DateTime(d.Year, d.Month, d.Day, 0, 0, 0), new DateTime(d.Year, d.Month, d.Day, 0, 0, 0).AddDays(1));
                            }
                        }
                        else if (activity == eActivityType.NonWork || activity == eActivityType.NonWorkPaid || activity == eActivityType.NonWorkUnPaid)
                        {
                            mySheetClone.SetCustomNONWorkTimes(new DateTime(d.Year, d.Month, d.Day, 0, 0, 0), new DateTime(d.Year, d.Month, d.Day, 0, 0, 0).AddDays(1));
                        }
                    }

                    // Every piece goes through AddTimeSheetItem, so all pieces of one item land in
                    // the same activity row with the same includeByDefault.
                    AddTimeSheetItem(mySheetClone, weekSummaryItems, activity, mondayDate, includeByDefault);
                }
            }
        }


        //To display human readable text in Grid (instead of just the element/item name - name is used for filtering & grouping purposes)...
        public static string GetActivityFriendlyName(eActivityType activity)
        {
            // Types without a case below, such as Absent, Lunch and OutsideWorkingHours, show
            // their enum name unchanged.
            string returnName = activity.ToString();

            switch (activity)
            {
                case eActivityType.AbsentAuthorised: returnName = "Absent (Authorised)"; break;
                case eActivityType.AbsentUnauthorised: returnName = "Absent (Unauthorised)"; break;
                case eActivityType.JobItem: returnName = "Job"; break;
                case eActivityType.JobItemOutwardTravel: returnName = "Job Outward Travel"; break;
                case eActivityType.JobItemReturnTravel: returnName = "Job Return Travel"; break;
                case eActivityType.JobItemTravel: returnName = "Job Travel"; break;
                case eActivityType.NonWork: returnName = "Non Work"; break;
                case eActivityType.NonWorkPaid: returnName = "Non Work (Paid)"; break;
                case eActivityType.NonWorkUnPaid: returnName = "Non Work (Unpaid)"; break;
                case eActivityType.Vacation: returnName = "Holiday"; break;
                case eActivityType.BankHoliday: returnName = "Bank Holiday"; break;
                case eActivityType.TOTAL_FOR_PRINT: returnName = "TOTAL"; break;
                // The date header row gets an empty label, so only its per-day date strings show.
                case eActivityType.DATE_PRINT: returnName = ""; break;
            }

            return returnName;
        }


        /// <summary>
        /// Start of the seven day columns. Each TotalHours_* getter adds a day offset from 0 to 6
        /// to its date part.
        /// </summary>
        public DateTime MondayDate { get; set; }
        /// <summary>
        /// Read-only label derived from ActivityType through GetActivityFriendlyName.
        /// </summary>
        public string ActivityTypeString { get { return TimeSheetItemWeekSummaryContainer.GetActivityFriendlyName(ActivityType); } }
        public eActivityType ActivityType { get; set; }
        /// <summary>
        /// All items of this row, including those outside the week that the widened fetch brought
        /// in. Totals are computed from this list.
        /// </summary>
        public List<TimeSheetItemContainer> TimeSheetItems { get; set; }
        /// <summary>
        /// Copy of TimeSheetItems trimmed to items that overlap the week. BuildForEngineer uses it
        /// to decide which rows to return.
        /// </summary>
        public List<TimeSheetItemContainer> TimeSheetItemsFilteredForDisplay { get; set; }
        

        /// <summary>
        /// Activity types that rows are grouped by. TOTAL_FOR_PRINT and DATE_PRINT mark print-only
        /// rows whose day columns return the strings set through SetPrintTotalValues and
        /// SetPrintDates.
        /// </summary>
        public enum eActivityType
        {
            Absent,
            AbsentAuthorised,
            AbsentUnauthorised,
            Vacation,
            JobItem,
            JobItemTravel,
            JobItemOutwardTravel,
            JobItemReturnTravel,
            NonWork,
            NonWorkPaid,
            NonWorkUnPaid,
            Lunch,
            OutsideWorkingHours,
            BankHoliday,
            TOTAL_FOR_PRINT,
            DATE_PRINT
        }

        /// <summary>
        /// With chopping off, items are matched on their Date. With it on, they are matched on
        /// their StartTime date, which is the date each chopped piece belongs to. The Value of
        /// either property must be non-null for each item examined.
        /// </summary>
        public List<TimeSheetItemContainer> GetItemsForDate(DateTime d, bool chopItemsAroundMidnight)
        {
            if (chopItemsAroundMidnight == false) return TimeSheetItems.FindAll(o => o.Date.Value.Date == d.Date);
            else return TimeSheetItems.FindAll(o => o.StartTime.Value.Date == d.Date);
        }

        /// <summary>
        /// Sums item durations in hours for the items that match the given date. With chopping on,
        /// an item is matched by its start date, so an unchopped item that crosses midnight counts
        /// wholly on the day it starts. Returns null when nothing matched, so an empty day can be
        /// told apart from a day whose items sum to zero.
        /// </summary>
        private decimal? GetTotalForDate(DateTime d, bool chopItemsAroundMidnight)
        {
            decimal total = 0;
            bool hasValue = false;
            foreach (TimeSheetItemContainer item in TimeSheetItems)
            {
                if (chopItemsAroundMidnight == false)
                {
                    if (item.Date.Value.Date == d.Date)
                    {
                        // Durations are TimeSpan hours converted to decimal. For example, items of
                        // 1.5 h and 0.25 h on one day give 1.75.
                        total = total + Convert.ToDecimal((item.EndTime.Value - item.StartTime.Value).TotalHours);
                        hasValue = true;
                    }
                }

                if (chopItemsAroundMidnight == true)
                {
                    if (item.StartTime.Value.Date == d.Date)
                    {
                        total = total + Convert.ToDecimal((item.EndTime.Value - item.StartTime.Value).TotalHours);
                        hasValue = true;
                    }
                }
            }

            if (hasValue)
                return total;
            else
                return null;
        }

        /// <summary>
        /// Yes or No for the grid's include-in-total column, and empty for the two print-only row
        /// types.
        /// </summary>
        public string IncludeInTotal_Text
        {
            get
            {
                if (ActivityType == eActivityType.TOTAL_FOR_PRINT || ActivityType == eActivityType.DATE_PRINT)
                {
                    return "";
                }

                if (IncludeInTotal)
                {
                    return "Yes";
                }
                else
                {
                    return "No";
                }
            }
        }

        public bool IncludeInTotal
        {
            get { return _IncludeInTotal; }
            set { _IncludeInTotal = value; }
        }




        /// <summary>
        /// Formats decimal hours as whole hours, a colon and two-digit minutes. For example, 2.25
        /// gives 2:15 and 1.1 gives 1:06. Despite its name, the minutes variable holds the whole
        /// hours.
        /// </summary>
        public static string FormatTime(decimal hours)
        {
            int minutes = Convert.ToInt32(Math.Truncate(hours));
            decimal remainingPart = (hours - Convert.ToDecimal(minutes)) * 60;
            int secondsRemaining = Convert.ToInt32(Garrora.Utilities.Rounding.Round(remainingPart, 0));

            // remainingPart is the unrounded fraction of an hour times 60. The "00" format rounds
            // it to whole minutes only in the text it produces.
            return minutes.ToString("0") + ":" + (remainingPart).ToString("00");
        }




        /// <summary>
        /// Keeps the whole hours and rounds the fraction to whole minutes. For example, 1.26 h
        /// gives 0.26 × 60 = 15.6 minutes, which rounds to 16, and the result is 1 + 16/60 ≈ 1.2667
        /// h. Because of that, FormatTime later shows exactly 16 minutes.
        /// </summary>
        public static decimal RoundToNearestMinute(decimal hours)
        {
            int minutes = Convert.ToInt32(Math.Truncate(hours));
            decimal remainingPartRounded = Convert.ToDecimal(Convert.ToInt32((Rounding.Round(((hours - Convert.ToDecimal(minutes)) * 60), 0)))) / 60;

            return (decimal)minutes + remainingPartRounded;
        }

        /// <summary>
        /// Monday column text. Print rows return the supplied strings, which are null if the setter
        /// was never called. Every other row formats the cached total: minutes text when cumulative
        /// rounding and hours-and-minutes are both on, a decimal value in Decimal format, and
        /// minutes text for any other format. The other weekday and week display properties repeat
        /// this logic.
        /// </summary>
        public string TotalHours_MON_ForDisplay
        {
            get
            {
                string returnValue = "";

                if (ActivityType == eActivityType.TOTAL_FOR_PRINT)
                {
                    return PrintTotalMON;
                }
                if (ActivityType == eActivityType.DATE_PRINT)
                {
                    return DATE_MON;
                }

                // Under cumulative rounding in hours-and-minutes format, TotalHours_MON has
                // already been rounded to the minute, so FormatTime only lays it out.
                if (Settings.TimeSheets.AnalysisCumulativeRounding && Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
                {
                    if (TotalHours_MON.HasValue)
                    {
                        returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_MON.Value);
                    }
                    else
                    {
                        returnValue = "";
                    }
                }
                else
                {
                    if (TotalHours_MON.HasValue)
                    {
                        // In Decimal mode, the value is rounded for display only when cumulative
                        // rounding is off. With it on, the stored total is already rounded.
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        {
                            if (Settings.TimeSheets.AnalysisCumulativeRounding)
                            {
                                returnValue = TotalHours_MON.Value.ToString();
                            }
                            else
                            {
                                returnValue = Rounding.Round(TotalHours_MON.Value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
                            }
                        }
                        else
                        {
                            // Reached when the format is not Decimal and cumulative rounding is
                            // off. The raw total is then shown as hours and minutes, with the
                            // minutes rounded only in the text.
                            returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_MON.Value);
                        }
                    }
                    else
                    {
                        returnValue = "";
                    }
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Lazily computed Monday total, cached until TotalHours_MON_CACHED is set back to false.
        /// The other six days follow the same pattern with offsets 1 to 6 from MondayDate.
        /// </summary>
        public decimal? TotalHours_MON
        {
            get
            {
                if (TotalHours_MON_CACHED == false)
                {
                    // Always groups by start date, whatever chop setting the row was built with.
                    // This matches the pieces SplitAndAddTimeSheetItem produces.
                    _TotalHours_MON = GetTotalForDate(this.MondayDate.Date, true);
                    // With cumulative rounding on, the day total is rounded before caching: to
                    // AnalysisDecimalPlaces in Decimal format, otherwise to the nearest minute.
                    // Week totals are then built from these rounded values.
                    if (_TotalHours_MON.HasValue && Settings.TimeSheets.AnalysisCumulativeRounding)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                            _TotalHours_MON = Garrora.Utilities.Rounding.Round(_TotalHours_MON.Value, Settings.TimeSheets.AnalysisDecimalPlaces);
                        else
                            _TotalHours_MON = RoundToNearestMinute(_TotalHours_MON.Value);
                    }
                    // The flag is set even when the result is null, so an empty day is not
                    // recomputed on each read.
                    TotalHours_MON_CACHED = true;
                }
                return _TotalHours_MON;
            }
        }


        /// <summary>
        /// Tuesday column text, the same as the Monday logic but using PrintTotalTUE, DATE_TUE and
        /// TotalHours_TUE.
        /// </summary>
        public string TotalHours_TUE_ForDisplay
        {
            get
            {
                string returnValue = "";

                if (ActivityType == eActivityType.TOTAL_FOR_PRINT)
                {
                    return PrintTotalTUE;
                }
                if (ActivityType == eActivityType.DATE_PRINT)
                {
                    return DATE_TUE;
                }

                if (Settings.TimeSheets.AnalysisCumulativeRounding && Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
                {
                    if (TotalHours_TUE.HasValue)
                    {
                        returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_TUE.Value);
                    }
                    else
                    {
                        returnValue = "";
                    }
                }
                else
                {
                    if (TotalHours_TUE.HasValue)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        {
                            if (Settings.TimeSheets.AnalysisCumulativeRounding)
                            {
                                returnValue = TotalHours_TUE.Value.ToString();
                            }
                            else
                            {
                                returnValue = Rounding.Round(TotalHours_TUE.Value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
                            }
                        }
                        else
                        {
                            returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_TUE.Value);
                        }
                    }
                    else
                    {
                        returnValue = "";
                    }
                }

                return returnValue;
            }
        }

        public decimal? TotalHours_TUE
        {
            get
            {
                if (TotalHours_TUE_CACHED == false)
                {
                    // Tuesday is MondayDate plus one day at midnight, and items are matched by
                    // their start date.
                    _TotalHours_TUE = GetTotalForDate(this.MondayDate.Date.AddDays(1), true);
                    if (_TotalHours_TUE.HasValue && Settings.TimeSheets.AnalysisCumulativeRounding)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                            _TotalHours_TUE = Garrora.Utilities.Rounding.Round(_TotalHours_TUE.Value, Settings.TimeSheets.AnalysisDecimalPlaces);
                        else
                            _TotalHours_TUE = RoundToNearestMinute(_TotalHours_TUE.Value);
                    }
                    TotalHours_TUE_CACHED = true;
                }
                return _TotalHours_TUE;
            }
        }


        /// <summary>
        /// Wednesday column text, using PrintTotalWED, DATE_WED and TotalHours_WED.
        /// </summary>
        public string TotalHours_WED_ForDisplay
        {
            get
            {
                string returnValue = "";

                if (ActivityType == eActivityType.TOTAL_FOR_PRINT)
                {
                    return PrintTotalWED;
                }
                if (ActivityType == eActivityType.DATE_PRINT)
                {
                    return DATE_WED;
                }

                if (Settings.TimeSheets.AnalysisCumulativeRounding && Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
                {
                    if (TotalHours_WED.HasValue)
                    {
                        returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_WED.Value);
                    }
                    else
                    {
                        returnValue = "";
                    }
                }
                else
                {
                    if (TotalHours_WED.HasValue)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        {
                            if (Settings.TimeSheets.AnalysisCumulativeRounding)
                            {
                                returnValue = TotalHours_WED.Value.ToString();
                            }
                            else
                            {
                                returnValue = Rounding.Round(TotalHours_WED.Value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
                            }
                        }
                        else
                        {
                            returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_WED.Value);
                        }
                    }
                    else
                    {
                        returnValue = "";
                    }
                }

                return returnValue;
            }
        }

        public decimal? TotalHours_WED
        {
            get
            {
                if (TotalHours_WED_CACHED == false)
                {
                    // Wednesday is MondayDate plus two days.
                    _TotalHours_WED = GetTotalForDate(this.MondayDate.Date.AddDays(2), true);
                    if (_TotalHours_WED.HasValue && Settings.TimeSheets.AnalysisCumulativeRounding)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                            _TotalHours_WED = Garrora.Utilities.Rounding.Round(_TotalHours_WED.Value, Settings.TimeSheets.AnalysisDecimalPlaces);
                        else
                            _TotalHours_WED = RoundToNearestMinute(_TotalHours_WED.Value);
                    }
                    TotalHours_WED_CACHED = true;
                }
                return _TotalHours_WED;
            }
        }


        /// <summary>
        /// Thursday column text, using PrintTotalTHU, DATE_THU and TotalHours_THU.
        /// </summary>
        public string TotalHours_THU_ForDisplay
        {
            get
            {
                string returnValue = "";

                if (ActivityType == eActivityType.TOTAL_FOR_PRINT)
                {
                    return PrintTotalTHU;
                }
                if (ActivityType == eActivityType.DATE_PRINT)
                {
                    return DATE_THU;
                }

                if (Settings.TimeSheets.AnalysisCumulativeRounding && Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
                {
                    if (TotalHours_THU.HasValue)
                    {
                        returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_THU.Value);
                    }
                    else
                    {
                        returnValue = "";
                    }
                }
                else
                {
                    if (TotalHours_THU.HasValue)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        {
                            if (Settings.TimeSheets.AnalysisCumulativeRounding)
                            {
                                returnValue = TotalHours_THU.Value.ToString();
                            }
                            else
                            {
                                returnValue = Rounding.Round(TotalHours_THU.Value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
                            }
                        }
                        else
                        {
                            returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_THU.Value);
                        }
                    }
                    else
                    {
                        returnValue = "";
                    }
                }

                return returnValue;
            }
        }

        public decimal? TotalHours_THU
        {
            get
            {
                if (TotalHours_THU_CACHED == false)
                {
                    // Thursday is MondayDate plus three days.
                    _TotalHours_THU = GetTotalForDate(this.MondayDate.Date.AddDays(3), true);
                    if (_TotalHours_THU.HasValue && Settings.TimeSheets.AnalysisCumulativeRounding)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                            _TotalHours_THU = Garrora.Utilities.Rounding.Round(_TotalHours_THU.Value, Settings.TimeSheets.AnalysisDecimalPlaces);
                        else
                            _TotalHours_THU = RoundToNearestMinute(_TotalHours_THU.Value);
                    }
                    TotalHours_THU_CACHED = true;
                }
                return _TotalHours_THU;
            }
        }


        /// <summary>
        /// Friday column text, using PrintTotalFRI, DATE_FRI and TotalHours_FRI.
        /// </summary>
        public string TotalHours_FRI_ForDisplay
        {
            get
            {
                string returnValue = "";

                if (ActivityType == eActivityType.TOTAL_FOR_PRINT)
                {
                    return PrintTotalFRI;
                }
                if (ActivityType == eActivityType.DATE_PRINT)
                {
                    return DATE_FRI;
                }

                if (Settings.TimeSheets.AnalysisCumulativeRounding && Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
                {
                    if (TotalHours_FRI.HasValue)
                    {
                        returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_FRI.Value);
                    }
                    else
                    {
                        returnValue = "";
                    }
                }
                else
                {
                    if (TotalHours_FRI.HasValue)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        {
                            if (Settings.TimeSheets.AnalysisCumulativeRounding)
                            {
                                returnValue = TotalHours_FRI.Value.ToString();
                            }
                            else
                            {
                                returnValue = Rounding.Round(TotalHours_FRI.Value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
                            }
                        }
                        else
                        {
                            returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_FRI.Value);
                        }
                    }
                    else
                    {
                        returnValue = "";
                    }
                }

                return returnValue;
            }
        }

        public decimal? TotalHours_FRI
        {
            get
            {
                if (TotalHours_FRI_CACHED == false)
                {
                    // Friday is MondayDate plus four days.
                    _TotalHours_FRI = GetTotalForDate(this.MondayDate.Date.AddDays(4), true);
                    if (_TotalHours_FRI.HasValue && Settings.TimeSheets.AnalysisCumulativeRounding)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                            _TotalHours_FRI = Garrora.Utilities.Rounding.Round(_TotalHours_FRI.Value, Settings.TimeSheets.AnalysisDecimalPlaces);
                        else
                            _TotalHours_FRI = RoundToNearestMinute(_TotalHours_FRI.Value);
                    }
                    TotalHours_FRI_CACHED = true;
                }
                return _TotalHours_FRI;
            }
        }


        /// <summary>
        /// Saturday column text, using PrintTotalSAT, DATE_SAT and TotalHours_SAT.
        /// </summary>
        public string TotalHours_SAT_ForDisplay
        {
            get
            {
                string returnValue = "";

                if (ActivityType == eActivityType.TOTAL_FOR_PRINT)
                {
                    return PrintTotalSAT;
                }
                if (ActivityType == eActivityType.DATE_PRINT)
                {
                    return DATE_SAT;
                }

                if (Settings.TimeSheets.AnalysisCumulativeRounding && Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
                {
                    if (TotalHours_SAT.HasValue)
                    {
                        returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_SAT.Value);
                    }
                    else
                    {
                        returnValue = "";
                    }
                }
                else
                {
                    if (TotalHours_SAT.HasValue)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        {
                            if (Settings.TimeSheets.AnalysisCumulativeRounding)
                            {
                                returnValue = TotalHours_SAT.Value.ToString();
                            }
                            else
                            {
                                returnValue = Rounding.Round(TotalHours_SAT.Value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
                            }
                        }
                        else
                        {
                            returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_SAT.Value);
                        }
                    }
                    else
                    {
                        returnValue = "";
                    }
                }

                return returnValue;
            }
        }

        public decimal? TotalHours_SAT
        {
            get
            {
                if (TotalHours_SAT_CACHED == false)
                {
                    // Saturday is MondayDate plus five days.
                    _TotalHours_SAT = GetTotalForDate(this.MondayDate.Date.AddDays(5), true);
                    if (_TotalHours_SAT.HasValue && Settings.TimeSheets.AnalysisCumulativeRounding)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                            _TotalHours_SAT = Garrora.Utilities.Rounding.Round(_TotalHours_SAT.Value, Settings.TimeSheets.AnalysisDecimalPlaces);
                        else
                            _TotalHours_SAT = RoundToNearestMinute(_TotalHours_SAT.Value);
                    }
                    TotalHours_SAT_CACHED = true;
                }
                return _TotalHours_SAT;
            }
        }


        /// <summary>
        /// Sunday column text, using PrintTotalSUN, DATE_SUN and TotalHours_SUN.
        /// </summary>
        public string TotalHours_SUN_ForDisplay
        {
            get
            {
                string returnValue = "";

                if (ActivityType == eActivityType.TOTAL_FOR_PRINT)
                {
                    return PrintTotalSUN;
                }
                if (ActivityType == eActivityType.DATE_PRINT)
                {
                    return DATE_SUN;
                }

                if (Settings.TimeSheets.AnalysisCumulativeRounding && Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
                {
                    if (TotalHours_SUN.HasValue)
                    {
                        returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_SUN.Value);
                    }
                    else
                    {
                        returnValue = "";
                    }
                }
                else
                {
                    if (TotalHours_SUN.HasValue)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        {
                            if (Settings.TimeSheets.AnalysisCumulativeRounding)
                            {
                                returnValue = TotalHours_SUN.Value.ToString();
                            }
                            else
                            {
                                returnValue = Rounding.Round(TotalHours_SUN.Value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
                            }
                        }
                        else
                        {
                            returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_SUN.Value);
                        }
                    }
                    else
                    {
                        returnValue = "";
                    }
                }

                return returnValue;
            }
        }

        public decimal? TotalHours_SUN
        {
            get
            {
                if (TotalHours_SUN_CACHED == false)
                {
                    // Sunday is MondayDate plus six days, the last column of the week.
                    _TotalHours_SUN = GetTotalForDate(this.MondayDate.Date.AddDays(6), true);
                    if (_TotalHours_SUN.HasValue && Settings.TimeSheets.AnalysisCumulativeRounding)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                            _TotalHours_SUN = Garrora.Utilities.Rounding.Round(_TotalHours_SUN.Value, Settings.TimeSheets.AnalysisDecimalPlaces);
                        else
                            _TotalHours_SUN = RoundToNearestMinute(_TotalHours_SUN.Value);
                    }
                    TotalHours_SUN_CACHED = true;
                }
                return _TotalHours_SUN;
            }
        }




        /// <summary>
        /// Week column text. It has no DATE_PRINT branch, so a date header row falls through to the
        /// computed week total of its own items and shows an empty string when it has none.
        /// </summary>
        public string TotalHours_WEEK_ForDisplay
        {
            get
            {
                string returnValue = "";

                if (ActivityType == eActivityType.TOTAL_FOR_PRINT)
                {
                    return PrintTotalWEEK;
                }


                if (Settings.TimeSheets.AnalysisCumulativeRounding && Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.HoursAndMinutes)
                {
                    if (TotalHours_WEEK.HasValue)
                    {
                        returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_WEEK.Value);
                    }
                    else
                    {
                        returnValue = "";
                    }
                }
                else
                {
                    if (TotalHours_WEEK.HasValue)
                    {
                        if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        {
                            if (Settings.TimeSheets.AnalysisCumulativeRounding)
                            {
                                returnValue = TotalHours_WEEK.Value.ToString();
                            }
                            else
                            {
                                returnValue = Rounding.Round(TotalHours_WEEK.Value, Settings.TimeSheets.AnalysisDecimalPlaces).ToString();
                            }
                        }
                        else
                        {
                            returnValue = TimeSheetItemWeekSummaryContainer.FormatTime(TotalHours_WEEK.Value);
                        }
                    }
                    else
                    {
                        returnValue = "";
                    }
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Not cached. It sums the seven cached day totals on every read and returns null when
        /// every day is null. Under cumulative rounding the days are rounded first and the sum is
        /// rounded again. For example, with two decimal places, days of 1.333 and 2.333 become 1.33
        /// and 2.33, giving 3.66, whereas rounding the raw 3.666 would give 3.67.
        /// </summary>
        public decimal? TotalHours_WEEK
        {
            get
            {
                decimal returnValue = 0;
                bool valuesFound = false;

                if (this.TotalHours_MON.HasValue)
                {
                    returnValue = returnValue + this.TotalHours_MON.Value;
                    valuesFound = true;
                }
                if (this.TotalHours_TUE.HasValue)
                {
                    returnValue = returnValue + this.TotalHours_TUE.Value;
                    valuesFound = true;
                }
                if (this.TotalHours_WED.HasValue)
                {
                    returnValue = returnValue + this.TotalHours_WED.Value;
                    valuesFound = true;
                }
                if (this.TotalHours_THU.HasValue)
                {
                    returnValue = returnValue + this.TotalHours_THU.Value;
                    valuesFound = true;
                }
                if (this.TotalHours_FRI.HasValue)
                {
                    returnValue = returnValue + this.TotalHours_FRI.Value;
                    valuesFound = true;
                }
                if (this.TotalHours_SAT.HasValue)
                {
                    returnValue = returnValue + this.TotalHours_SAT.Value;
                    valuesFound = true;
                }
                if (this.TotalHours_SUN.HasValue)
                {
                    returnValue = returnValue + this.TotalHours_SUN.Value;
                    valuesFound = true;
                }

                // Rounding the sum again matters mainly in minutes format, where the per-day
                // values of RoundToNearestMinute are repeating decimals such as 16/60, and it
                // brings their sum back to a whole minute.
                if (valuesFound && Settings.TimeSheets.AnalysisCumulativeRounding)
                {
                    if (Settings.TimeSheets.AnalysisDisplayFormat == Settings.TimeSheets.eAnalysisDisplayFormat.Decimal)
                        return Garrora.Utilities.Rounding.Round(returnValue, Settings.TimeSheets.AnalysisDecimalPlaces);
                    else
                        return RoundToNearestMinute(returnValue);
                }
                else if (valuesFound && Settings.TimeSheets.AnalysisCumulativeRounding == false)
                    return returnValue;
                else
                    return null;
            }
        }

        /// <summary>
        /// Stores the column header strings returned by the day ForDisplay properties when
        /// ActivityType is DATE_PRINT. The strings are kept exactly as given.
        /// </summary>
        public void SetPrintDates(string mon, string tue, string wed, string thu, string fri, string sat, string sun)
        {
            DATE_MON = mon;
            DATE_TUE = tue;
            DATE_WED = wed;
            DATE_THU = thu;
            DATE_FRI = fri;
            DATE_SAT = sat;
            DATE_SUN = sun;

        }

        /// <summary>
        /// Stores the strings returned by the day and week ForDisplay properties when ActivityType
        /// is TOTAL_FOR_PRINT. Nothing computed in this class fills them, so the caller supplies
        /// the totals.
        /// </summary>
        public void SetPrintTotalValues(string mon, string tue, string wed, string thu, string fri, string sat, string sun, string week)
        {
            PrintTotalMON = mon;
            PrintTotalTUE = tue;
            PrintTotalWED = wed;
            PrintTotalTHU = thu;
            PrintTotalFRI = fri;
            PrintTotalSAT = sat;
            PrintTotalSUN = sun;

            PrintTotalWEEK = week;
        }
    }
}
