/*
 * Presents one timesheet row over any of several source records: non-work time, a job item, a
 * staff absence, a staff vacation, or a contact standing in for lunch, outside working hours or a
 * bank holiday. Every property tests BaseObject's runtime type and reads that record's own fields,
 * giving null or UNKNOWN for anything else. For job items, Context picks the work itself or an
 * outward or return travel leg, and times set through the SetCustom... methods override the stored
 * ones. Time setters write back only to non-work records, and the owning contact is looked up once
 * and cached. GetList gathers four record kinds for a date range and sorts them by date.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Containers
{
    public class TimeSheetItemContainer
    {
        /// <summary>
        /// Only job-item rows read this: it picks whether the row stands for the work itself or for
        /// the outward or return travel leg, changing both the label prefix in AsText and which
        /// stored or custom start and end times are returned.
        /// </summary>
        public enum eContext { Default, JobItemOutwardTravel, JobItemReturnTravel }
        private eContext _Context = eContext.Default;
        public eContext Context { get { return _Context; } set { _Context = value; } }

        /// <summary>
        /// One flag for all four custom pairs: after any SetCustom... call, StartTime and EndTime
        /// return the custom fields in every branch that has them, so a pair never set comes back
        /// as DateTime.MinValue rather than the stored time.
        /// </summary>
        private bool UseCustomValues = false;
        private DateTime _CustomWorkStart, _CustomWorkEnd;
        private DateTime _CustomOutwardStart, _CustomOutwardEnd;
        private DateTime _CustomReturnStart, _CustomReturnEnd;
        private DateTime _CustomNonWorkStart, _CustomNonWorkEnd;

        /// <summary>
        /// Placeholder labels AsText gives an unnamed gap marker; AsText_ForPrint blanks only the
        /// first, so the uneditable one still prints.
        /// </summary>
        public const string RIGHT_CLICK_TO_SELECT_ACTIVITY = "<<right click to select activity type>>";
        public const string RIGHT_CLICK_TO_SELECT_ACTIVITY_CANT_EDIT = "<<unallocated time>>";

        /// <summary>
        /// Set by the Contact getter once its lookup has run; clearing it makes the next Contact
        /// read look the record up again.
        /// </summary>
        [GarroraCacheFlag] public bool Contact_CACHED;
        private Garrora.Data.TContact _Contact;

        /// <summary>
        /// True after any of the four SetCustom... methods, including the work and non-work ones,
        /// not only the travel ones.
        /// </summary>
        public bool UsingCustomTravelValues { get { return UseCustomValues; } }
        /// <summary>
        /// Accepts null; a null record makes AsText return UNKNOWN and Date, StartTime and EndTime
        /// return null.
        /// </summary>
        public TimeSheetItemContainer(Garrora.Data.TBase baseObject)
        {
            BaseObject = baseObject;
        }
        public void SetCustomOutwardTravelTimes(DateTime outwardStart, DateTime outwardEnd)
        {
            _CustomOutwardStart = outwardStart; _CustomOutwardEnd = outwardEnd; UseCustomValues = true;
        }
        public void SetCustomReturnTravelTimes(DateTime returnStart, DateTime returnEnd)
        {
            _CustomReturnStart = returnStart; _CustomReturnEnd = returnEnd; UseCustomValues = true;
        }
        public void SetCustomWorkTimes(DateTime workStart, DateTime workEnd)
        {
            _CustomWorkStart = workStart; _CustomWorkEnd = workEnd; UseCustomValues = true;
        }
        /// <summary>
        /// Each SetCustom... method replaces only its own pair but turns on the shared flag for all
        /// of them.
        /// </summary>
        public void SetCustomNONWorkTimes(DateTime nonWorkStart, DateTime nonWorkEnd)
        {
            _CustomNonWorkStart = nonWorkStart;
            _CustomNonWorkEnd = nonWorkEnd;
            UseCustomValues = true;
        }
        /// <summary>
        /// Shallow copy: the clone shares BaseObject, so edits through the time setters reach the
        /// same record, while Context, the custom times and the contact cache are copied and can
        /// then change apart.
        /// </summary>
        public TimeSheetItemContainer Clone()
        {
            return (TimeSheetItemContainer)MemberwiseClone();
        }
        public Garrora.Data.TBase BaseObject { get; set; }
        /// <summary>
        /// Reads and writes the type of a non-work record only; reads give -1 and writes are
        /// dropped for any other record.
        /// </summary>
        public int NonWorkTypeID
        {
            get
            {
                int n = -1;
                if (BaseObject != null && BaseObject is Garrora.Data.TNonWorkTime) n = ((Garrora.Data.TNonWorkTime)BaseObject).NonWorkTypeID;
                return n;
            }
            set
            {
                if (BaseObject != null && BaseObject is Garrora.Data.TNonWorkTime) ((Garrora.Data.TNonWorkTime)BaseObject).NonWorkTypeID = value;
            }
        }
        /// <summary>
        /// Empty text when there is no start time; the slash and colon in the pattern are replaced
        /// by the current culture's date and time separators.
        /// </summary>
        public string Start_ForPrint
        {
            get
            {
                if (StartTime.HasValue)
                    return StartTime.Value.ToString("dd/MM/yyyy HH:mm");
                else
                    return "";
            }
        }
        public string End_ForPrint
        {
            get
            {
                if (EndTime.HasValue)
                    return EndTime.Value.ToString("dd/MM/yyyy HH:mm");
                else
                    return "";
            }
        }

        /// <summary>
        /// Same as AsText except that the editable gap placeholder becomes empty text for printing.
        /// </summary>
        public string AsText_ForPrint
        {
            get
            {
                string s = AsText;
                if (s == RIGHT_CLICK_TO_SELECT_ACTIVITY) s = "";
                return s;
            }
        }
        /// <summary>
        /// Label chosen by the record's runtime type. Job items join job number, company name,
        /// title and single-line address with commas, skipping empty parts: job number 42 with only
        /// a title of Survey gives "Job Item : 42, Survey", or "Job Travel Out : 42, Survey" in
        /// outward-travel context.
        /// </summary>
        public string AsText
        {
            get
            {
                // Returned only when no branch below returns, such as for a null or unlisted
                // record, or a contact whose timesheet context is none of the three handled here.
                string a = "UNKNOWN";
                if (BaseObject is Garrora.Data.TJobItem)
                {
                    string jobSummaryText = "";
                    Garrora.Data.TJobItem jitem = (Garrora.Data.TJobItem)BaseObject;
                    // Without a loaded job the summary stays empty, giving for example "Job Item :
                    // " with nothing after the colon.
                    if (jitem.Job != null)
                    {
                        jobSummaryText = jitem.Job.JobNumber.ToString();
                        if (jitem.CompanyName != null && jitem.CompanyName != "")
                            jobSummaryText += ", " + jitem.CompanyName;
                        if (jitem.Job.Title != null && jitem.Job.Title != "")
                            jobSummaryText += ", " + jitem.Job.Title;
                        if (jitem.Job.LocationAddressSingleLine != null && jitem.Job.LocationAddressSingleLine != "")
                            jobSummaryText += ", " + jitem.Job.LocationAddressSingleLine;
                    }
                    // Context only changes the prefix; the job summary text is the same for all
                    // three.
                    if (Context == eContext.JobItemOutwardTravel)
                        return "Job Travel Out : " + jobSummaryText;
                    else if (Context == eContext.JobItemReturnTravel)
                        return "Job Travel Return : " + jobSummaryText;
                    return "Job Item : " + jobSummaryText;
                }
                else if (BaseObject is Garrora.Data.TNonWorkTime)
                {
                    // A gap marker with no type text yet gets a placeholder chosen by
                    // AllowUserEdit; once it has a type, and for any other non-work record, the
                    // type text is shown.
                    if (((Garrora.Data.TNonWorkTime)BaseObject).IsGapMarker)
                    {
                        if (((Garrora.Data.TNonWorkTime)BaseObject).NonWorkType_String == "")
                        {
                            if (((Garrora.Data.TNonWorkTime)BaseObject).AllowUserEdit)
                                return RIGHT_CLICK_TO_SELECT_ACTIVITY;
                            else
                                return RIGHT_CLICK_TO_SELECT_ACTIVITY_CANT_EDIT;
                        }
                        else
                        {
                            return ((Garrora.Data.TNonWorkTime)BaseObject).NonWorkType_String;
                        }
                    }
                    else
                    {
                        return ((Garrora.Data.TNonWorkTime)BaseObject).NonWorkType_String;
                    }
                }
                else if (BaseObject is Garrora.Data.TStaffAbsent)
                {
                    Garrora.Data.TStaffAbsent sa = (Garrora.Data.TStaffAbsent)BaseObject;
                    // Any absence type other than Authorised is shown as unauthorised.
                    if (sa.AbsentType == Garrora.Data.TStaffAbsent.eAbsentType.Authorised)
                    {
                        // Durations other than AM and PM are labelled as a full-day absence, here
                        // and in the branch below.
                        if (sa.AbsentDuration == Garrora.Data.TStaffAbsent.eAbsentDuration.AM)
                            return "Absent AM (Authorised)";
                        else if (sa.AbsentDuration == Garrora.Data.TStaffAbsent.eAbsentDuration.PM)
                            return "Absent PM (Authorised)";
                        else
                            return "Absent (Authorised)";
                    }
                    else
                    {
                        if (sa.AbsentDuration == Garrora.Data.TStaffAbsent.eAbsentDuration.AM)
                            return "Absent AM (Unauthorised)";
                        else if (sa.AbsentDuration == Garrora.Data.TStaffAbsent.eAbsentDuration.PM)
                            return "Absent PM (Unauthorised)";
                        else
                            return "Absent (Unauthorised)";
                    }
                }
                else if (BaseObject is Garrora.Data.TStaffVacation)
                {
                    // Any vacation duration other than AM or PM is labelled as a full holiday.
                    if (((Garrora.Data.TStaffVacation)BaseObject).VacationDuration == Garrora.Data.TStaffVacation.eVacationDuration.AM)
                        return "Holiday AM";
                    else if (((Garrora.Data.TStaffVacation)BaseObject).VacationDuration == Garrora.Data.TStaffVacation.eVacationDuration.PM)
                        return "Holiday PM";
                    else
                        return "Holiday";
                }
                else if (BaseObject is Garrora.Data.TContact)
                {
                    // Contacts stand in for lunch, outside-working-hours and bank-holiday rows
                    // through timeSheetContext; any other context falls through to UNKNOWN.
                    if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.Lunch)
                        return "Lunch";
                    else if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.OutsideWorkHours)
                        return "Outside Working Hours";
                    else if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.BankHoliday)
                        return "Bank Holiday";
                }
                return a;
            }
        }
        /// <summary>
        /// Empty text, not null, when no contact is found.
        /// </summary>
        public string ContactName
        {
            get
            {
                if (Contact == null)
                    return "";
                else
                    return Contact.DisplayName;
            }
        }
        /// <summary>
        /// Looks up the owning contact once and caches it. Non-work, job-item, absence and vacation
        /// records load it by their ContactID with the Archived read option when the ID is above
        /// zero; an ID of zero or less leaves it null. A RecordNotFoundException is swallowed and
        /// the null result cached; other exceptions escape and leave the flag unset, so the next
        /// read tries again.
        /// </summary>
        public Garrora.Data.TContact Contact
        {
            get
            {
                if (!Contact_CACHED)
                {
                    // Cleared first so a lookup that finds nothing caches null instead of a
                    // contact from an earlier load.
                    _Contact = null;
                    try
                    {
                        // A contact record is itself returned straight away by the last branch,
                        // without touching the cache field or flag.
                        if (BaseObject is Garrora.Data.TNonWorkTime && ((Garrora.Data.TNonWorkTime)BaseObject).ContactID > 0)
                            _Contact = new Data.TContact(((Garrora.Data.TNonWorkTime)BaseObject).ContactID, Data.TBase.eReadOptions.Archived);

                        else if (BaseObject is Garrora.Data.TJobItem && ((Garrora.Data.TJobItem)BaseObject).ContactID > 0)
                            _Contact = new Data.TContact(((Garrora.Data.TJobItem)BaseObject).ContactID, Data.TBase.eReadOptions.Archived);

                        else if (BaseObject is Garrora.Data.TStaffAbsent && ((Garrora.Data.TStaffAbsent)BaseObject).ContactID > 0)
                            _Contact = new Data.TContact(((Garrora.Data.TStaffAbsent)BaseObject).ContactID, Data.TBase.eReadOptions.Archived);

                        else if (BaseObject is Garrora.Data.TStaffVacation && ((Garrora.Data.TStaffVacation)BaseObject).ContactID > 0)
                            _Contact = new Data.TContact(((Garrora.Data.TStaffVacation)BaseObject).ContactID, Data.TBase.eReadOptions.Archived);

                        else if (BaseObject is Garrora.Data.TContact)
                            return (Garrora.Data.TContact)BaseObject;
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                    // Set even when nothing was found, so a missing contact is not looked up again
                    // on later reads.
                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }
        /// <summary>
        /// Day of the row, read per record type and used by SortField; a contact uses LunchDate
        /// whatever its timesheet context, and unlisted or null records give null.
        /// </summary>
        public DateTime? Date
        {
            get
            {
                if (BaseObject is Garrora.Data.TNonWorkTime)
                    return ((Garrora.Data.TNonWorkTime)BaseObject).Start_Date;
                else if (BaseObject is Garrora.Data.TJobItem)
                    return ((Garrora.Data.TJobItem)BaseObject).ItemDate;
                else if (BaseObject is Garrora.Data.TStaffAbsent)
                    return ((Garrora.Data.TStaffAbsent)BaseObject).AbsentDate;
                else if (BaseObject is Garrora.Data.TStaffVacation)
                    return ((Garrora.Data.TStaffVacation)BaseObject).VacationDate;
                else if (BaseObject is Garrora.Data.TContact)
                    return ((Garrora.Data.TContact)BaseObject).LunchDate;
                return null;
            }
        }

        /// <summary>
        /// The getter gives StartTime's date at midnight; the setter ignores null and changes only
        /// non-work records, through their own TimeSheetEditorSetStartDate, so it has no effect on
        /// other types.
        /// </summary>
        public DateTime? StartTime_Date
        {
            get { return StartTime == null ? null : new DateTime?(StartTime.Value.Date); }
            set
            {
                if (value == null) return;
                if (BaseObject != null && BaseObject is Garrora.Data.TNonWorkTime)
                    ((Garrora.Data.TNonWorkTime)BaseObject).TimeSheetEditorSetStartDate(value.Value);
            }
        }
        /// <summary>
        /// The getter returns the full StartTime, date included. The setter adds the value's whole
        /// Ticks to StartTime's date, so the value must carry only a time of day on the minimum
        /// date: 10:30 on it adds 10:30 to that midnight. It reads StartTime.Value first, which
        /// throws InvalidOperationException when StartTime is null, and then goes through the
        /// StartTime setter, which only changes non-work records.
        /// </summary>
        public DateTime? StartTime_Time
        {
            get { return StartTime == null ? null : new DateTime?(StartTime.Value); }
            set
            {
                if (value == null) return;
                StartTime = StartTime.Value.Date.AddTicks(value.Value.Ticks);
            }
        }
        /// <summary>
        /// Works like StartTime_Time, against EndTime and its setter.
        /// </summary>
        public DateTime? EndTime_Time
        {
            get { return EndTime == null ? null : new DateTime?(EndTime.Value); }
            set
            {
                if (value == null) return;
                EndTime = EndTime.Value.Date.AddTicks(value.Value.Ticks);
            }
        }
        /// <summary>
        /// Like StartTime_Date, passing the date to the non-work record's
        /// TimeSheetEditorSetEndDate.
        /// </summary>
        public DateTime? EndTime_Date
        {
            get { return EndTime == null ? null : new DateTime?(EndTime.Value.Date); }
            set
            {
                if (value == null) return;
                if (BaseObject != null && BaseObject is Garrora.Data.TNonWorkTime)
                    ((Garrora.Data.TNonWorkTime)BaseObject).TimeSheetEditorSetEndDate(value.Value);
            }
        }
        /// <summary>
        /// Weekday names of the start and end from the culture's dddd pattern: a row from Monday
        /// into Tuesday gives "Monday - Tuesday", equal names give one name, a single known end
        /// gives that name, and neither gives empty text.
        /// </summary>
        public string DayRange
        {
            get
            {
                string s = "";
                string e = "";
                if (StartTime.HasValue) s = StartTime.Value.ToString("dddd");
                if (EndTime.HasValue) e = EndTime.Value.ToString("dddd");
                if (s != "" && e != "")
                {
                    if (s == e) return s;
                    else return s + " - " + e;
                }
                else if (s != "") return s;
                else if (e != "") return e;
                return "";
            }
        }
        /// <summary>
        /// Full start moment of the row. Non-work records use Start_Time; job items use
        /// StartTime_ForTimeSheets for work, or for travel the travel date's midnight plus the time
        /// of day of the travel start time; absence and vacation combine their date with their
        /// StartTime's time of day; contacts depend on timesheet context. Custom values replace the
        /// stored ones for non-work records and job items only.
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                if (BaseObject is Garrora.Data.TNonWorkTime)
                {
                    if (UseCustomValues)
                        return _CustomNonWorkStart;
                    else
                        return ((Garrora.Data.TNonWorkTime)BaseObject).Start_Time;
                }
                else if (BaseObject is Garrora.Data.TJobItem)
                {
                    if (Context == eContext.JobItemOutwardTravel)
                    {
                        if (UseCustomValues)
                            return _CustomOutwardStart;
                        else
                            return ((Garrora.Data.TJobItem)BaseObject).OutwardTravelDate.Date.AddTicks(((Garrora.Data.TJobItem)BaseObject).OutwardTravelStartTime.TimeOfDay.Ticks);
                    }
                    else if (Context == eContext.JobItemReturnTravel)
                    {
                        if (UseCustomValues)
                            return _CustomReturnStart;
                        else
                            return ((Garrora.Data.TJobItem)BaseObject).ReturnTravelDate.Date.AddTicks(((Garrora.Data.TJobItem)BaseObject).ReturnTravelStartTime.TimeOfDay.Ticks);
                    }
                    else
                    {
                        if (UseCustomValues)
                            return _CustomWorkStart;
                        else
                            return ((Garrora.Data.TJobItem)BaseObject).StartTime_ForTimeSheets;
                    }
                }
                else if (BaseObject is Garrora.Data.TStaffAbsent)
                {
                    // Only the time of day of StartTime is used, so the row always falls on
                    // AbsentDate whatever date StartTime itself carries; the vacation branch below
                    // works the same way with VacationDate.
                    return ((Garrora.Data.TStaffAbsent)BaseObject).AbsentDate.Date.AddTicks(((Garrora.Data.TStaffAbsent)BaseObject).StartTime.TimeOfDay.Ticks);
                }
                else if (BaseObject is Garrora.Data.TStaffVacation)
                {
                    return ((Garrora.Data.TStaffVacation)BaseObject).VacationDate.Date.AddTicks(((Garrora.Data.TStaffVacation)BaseObject).StartTime.TimeOfDay.Ticks);
                }
                else if (BaseObject is Garrora.Data.TContact)
                {
                    if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.Lunch)
                    {
                        return ((Garrora.Data.TContact)BaseObject).LunchDate.Date.AddTicks(((Garrora.Data.TContact)BaseObject).LunchStartTime.TimeOfDay.Ticks);
                    }
                    else if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.OutsideWorkHours)
                    {
                        // The outside-hours start is returned as stored, with no date rebuilt from
                        // LunchDate or any other field.
                        return ((Garrora.Data.TContact)BaseObject).OutsideWorkHoursStart;
                    }
                    else if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.BankHoliday)
                    {
                        // An all-day bank holiday starts at midnight of its date; otherwise it
                        // runs from the contact's WorkStartTime to WorkEndTime on that date.
                        if (((Garrora.Data.TContact)BaseObject).BankHolidayAllDay)
                            return ((Garrora.Data.TContact)BaseObject).BankHolidayDate.Date;
                        else
                            return ((Garrora.Data.TContact)BaseObject).BankHolidayDate.Date.AddTicks(((Garrora.Data.TContact)BaseObject).WorkStartTime.TimeOfDay.Ticks);
                    }
                }
                return null;
            }
            // Ignores null and changes only non-work records, writing their Start and End rather
            // than the Start_Time the getter reads; while custom values are in use the getter
            // keeps returning them, so a change made here does not show through StartTime. Only
            // the value's time of day is taken, and Start keeps its date.
            set
            {
                if (value == null) return;

                if (BaseObject is Garrora.Data.TNonWorkTime)
                {
                    Garrora.Data.TNonWorkTime nonwork = (Garrora.Data.TNonWorkTime)BaseObject;
                    nonwork.Start = nonwork.Start.Date.AddTicks(value.Value.TimeOfDay.Ticks);
                    // End a day or more after the new Start: it moves to Start's date when its
                    // time of day is later than Start's, else to the next day. Example: Start
                    // 22:00 and End 06:00 next day; setting the start to 05:00 makes the gap 25
                    // hours, and since 06:00 is later than 05:00, End moves to 06:00 on Start's
                    // date.
                    if ((nonwork.End - nonwork.Start).Days > 0)
                    {
                        if (nonwork.End.TimeOfDay > nonwork.Start.TimeOfDay)
                            nonwork.End = nonwork.Start.Date.AddTicks(nonwork.End.TimeOfDay.Ticks);
                        else
                            nonwork.End = nonwork.Start.Date.AddDays(1).AddTicks(nonwork.End.TimeOfDay.Ticks);
                    }
                    else if (nonwork.End < nonwork.Start)
                    {
                        // End now earlier than Start keeps its time of day and moves to the day
                        // after Start's date: moving the start from 09:00 to 11:00 with End at
                        // 10:00 on the same day gives End 10:00 the next day.
                        nonwork.End = nonwork.Start.Date.AddDays(1).AddTicks(nonwork.End.TimeOfDay.Ticks);
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of StartTime with the same per-type sources, except that stored travel legs whose
        /// end time of day is earlier than their start cross midnight, and an all-day bank holiday
        /// ends at the next midnight, so it spans exactly 24 hours.
        /// </summary>
        public DateTime? EndTime
        {
            get
            {
                if (BaseObject is Garrora.Data.TNonWorkTime)
                {
                    if (UseCustomValues)
                        return _CustomNonWorkEnd;
                    else
                        return ((Garrora.Data.TNonWorkTime)BaseObject).End_Time;
                }
                else if (BaseObject is Garrora.Data.TJobItem)
                {
                    if (Context == eContext.JobItemOutwardTravel)
                    {
                        if (UseCustomValues)
                            return _CustomOutwardEnd;
                        else
                        {
                            // Overnight travel: a start of 23:30 and an end of 01:15 put the end
                            // at 01:15 on the day after OutwardTravelDate; the return leg below
                            // works the same way.
                            if (((Garrora.Data.TJobItem)BaseObject).OutwardTravelEndTime.TimeOfDay < ((Garrora.Data.TJobItem)BaseObject).OutwardTravelStartTime.TimeOfDay)
                                return ((Garrora.Data.TJobItem)BaseObject).OutwardTravelDate.Date.AddDays(1).AddTicks(((Garrora.Data.TJobItem)BaseObject).OutwardTravelEndTime.TimeOfDay.Ticks);
                            else
                                return ((Garrora.Data.TJobItem)BaseObject).OutwardTravelDate.Date.AddTicks(((Garrora.Data.TJobItem)BaseObject).OutwardTravelEndTime.TimeOfDay.Ticks);
                        }
                    }
                    else if (Context == eContext.JobItemReturnTravel)
                    {
                        if (UseCustomValues)
                            return _CustomReturnEnd;
                        else
                        {
                            if (((Garrora.Data.TJobItem)BaseObject).ReturnTravelEndTime.TimeOfDay < ((Garrora.Data.TJobItem)BaseObject).ReturnTravelStartTime.TimeOfDay)
                                return ((Garrora.Data.TJobItem)BaseObject).ReturnTravelDate.Date.AddDays(1).AddTicks(((Garrora.Data.TJobItem)BaseObject).ReturnTravelEndTime.TimeOfDay.Ticks);
                            else
                                return ((Garrora.Data.TJobItem)BaseObject).ReturnTravelDate.Date.AddTicks(((Garrora.Data.TJobItem)BaseObject).ReturnTravelEndTime.TimeOfDay.Ticks);
                        }
                    }
                    else
                    {
                        if (UseCustomValues)
                            return _CustomWorkEnd;
                        else
                            return ((Garrora.Data.TJobItem)BaseObject).EndTime_ForTimeSheets;
                    }
                }
                else if (BaseObject is Garrora.Data.TStaffAbsent)
                {
                    // Absence and vacation ends stay on their own date with no overnight rollover.
                    return ((Garrora.Data.TStaffAbsent)BaseObject).AbsentDate.Date.AddTicks(((Garrora.Data.TStaffAbsent)BaseObject).EndTime.TimeOfDay.Ticks);
                }
                else if (BaseObject is Garrora.Data.TStaffVacation)
                {
                    return ((Garrora.Data.TStaffVacation)BaseObject).VacationDate.Date.AddTicks(((Garrora.Data.TStaffVacation)BaseObject).EndTime.TimeOfDay.Ticks);
                }
                else if (BaseObject is Garrora.Data.TContact)
                {
                    if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.Lunch)
                    {
                        return ((Garrora.Data.TContact)BaseObject).LunchDate.Date.AddTicks(((Garrora.Data.TContact)BaseObject).LunchEndTime.TimeOfDay.Ticks);
                    }
                    else if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.OutsideWorkHours)
                    {
                        return ((Garrora.Data.TContact)BaseObject).OutsideWorkHoursEnd;
                    }
                    else if (((Garrora.Data.TContact)BaseObject).timeSheetContext == Garrora.Data.TContact.eTimesheetContext.BankHoliday)
                    {
                        if (((Garrora.Data.TContact)BaseObject).BankHolidayAllDay)
                            return ((Garrora.Data.TContact)BaseObject).BankHolidayDate.Date.AddDays(1);
                        else
                            return ((Garrora.Data.TContact)BaseObject).BankHolidayDate.Date.AddTicks(((Garrora.Data.TContact)BaseObject).WorkEndTime.TimeOfDay.Ticks);
                    }
                }
                return null;
            }
            // Like the StartTime setter but for the end: null is ignored, only non-work records
            // change, End keeps its date and takes the value's time of day, and End is then
            // shifted relative to Start.
            set
            {
                if (value == null) return;

                if (BaseObject is Garrora.Data.TNonWorkTime)
                {
                    Garrora.Data.TNonWorkTime nonwork = (Garrora.Data.TNonWorkTime)BaseObject;
                    nonwork.End = nonwork.End.Date.AddTicks(value.Value.TimeOfDay.Ticks);
                    if ((nonwork.End - nonwork.Start).Days > 0)
                    {
                        // End a whole day or more past Start moves back by the whole-day count
                        // when its time of day is later than Start's, otherwise by one day fewer.
                        // Example: Start 08:00 and End two days on at 17:00 differ by 2 days 9
                        // hours, so End moves back two days to 17:00 on Start's date.
                        int days = (nonwork.End - nonwork.Start).Days;
                        if (nonwork.End.TimeOfDay > nonwork.Start.TimeOfDay)
                            nonwork.End = nonwork.End.AddDays(0 - days);
                        else
                            nonwork.End = nonwork.End.AddDays(-(days - 1));
                    }
                    else if (nonwork.End < nonwork.Start)
                    {
                        // End before Start after the change moves to the day after Start's date
                        // with its new time: Start 22:00 and a new end of 06:00 on the same date
                        // give 06:00 the next day.
                        nonwork.End = nonwork.Start.Date.AddDays(1).AddTicks(nonwork.End.TimeOfDay.Ticks);
                    }
                }
            }
        }

        /// <summary>
        /// Sort key for GetList: Date, or a fixed early date when Date is null, so undated rows
        /// sort ahead of dated ones.
        /// </summary>
        public DateTime SortField
        {
            get
            {
                return Date == null ? new DateTime(1900, 1, 1) : Date.Value;
            }
        }

        /// <summary>
        /// Builds timesheet rows for a day range from four record kinds: non-work time, job time
        /// items, absences and vacations. Each job item yields one row in the default context, and
        /// no contact rows are built here. Each fetch runs from midnight of fromDate to 23:59 on
        /// toDate, so the time parts of both arguments are ignored. The list is then sorted by
        /// SortField.
        /// </summary>
        public static List<TimeSheetItemContainer> GetList(DateTime fromDate, DateTime toDate)
        {
            List<TimeSheetItemContainer> l = new List<TimeSheetItemContainer>();

            #region NonWork Time
            // The 23:59 upper bound keeps the range on toDate itself rather than reaching midnight
            // of the following day; the other three fetches use the same bounds.
            foreach (Garrora.Data.TNonWorkTime nonWorkTime in Garrora.Data.TNonWorkTime.GetList(fromDate.Date, toDate.Date.AddHours(23).AddMinutes(59)))
            {
                l.Add(new TimeSheetItemContainer(nonWorkTime));
            }
            #endregion

            #region Job Items
            foreach (Garrora.Data.TJobItem jitem in Garrora.Data.TJobItem.GetListOfTimeItems(fromDate.Date, toDate.Date.AddHours(23).AddMinutes(59)))
            {
                l.Add(new TimeSheetItemContainer(jitem));
            }
            #endregion

            #region Absence
            foreach (Garrora.Data.TStaffAbsent sa in Garrora.Data.TStaffAbsent.GetList(fromDate.Date, toDate.Date.AddHours(23).AddMinutes(59)))
            {
                l.Add(new TimeSheetItemContainer(sa));
            }
            #endregion

            #region Vacation
            foreach (Garrora.Data.TStaffVacation sv in Garrora.Data.TStaffVacation.GetList(fromDate.Date, toDate.Date.AddHours(23).AddMinutes(59)))
            {
                l.Add(new TimeSheetItemContainer(sv));
            }
            #endregion

            // List.Sort is unstable, so rows sharing a SortField value need not keep the order in
            // which they were fetched.
            l.Sort(delegate(TimeSheetItemContainer a, TimeSheetItemContainer b)
            {
                return a.SortField.CompareTo(b.SortField);
            });

            return l;
        }
    }
}
