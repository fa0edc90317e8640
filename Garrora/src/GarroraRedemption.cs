/*
 * Wraps a Redemption RDO session to read and write Outlook data. It walks folder trees, finds
 * stores, folders and appointments by entry ID, filters a folder's appointments by date range
 * through a MAPI table, reads the default reply address and sends mail from the Outbox. Each
 * instance owns the session created by Init, which the constructor calls; a static first session
 * can be created beforehand on the host's main thread through a registered callback, and both
 * creation paths set the Redemption DLL locations first. The recurrence part packs an
 * OutlookRecurrenceContainer into a byte array, using little-endian append helpers and minute
 * counts from 1601-01-01, and the test routine writes that array with related named properties
 * onto matching appointments.
 */
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Garrora
{
    /// <summary>
    /// This application is the Redemption COM object helper. This will send an email, using the default outlook profile.
    /// </summary>
    public class GarroraRedemption
    {
        public QueryAbortThread OnQueryAbortThread = null;
        #region Fields

        public const string FIELD_SENDER = "SenderEmailAddress";
        public const string FIELD_TO = "To";
        public const string FIELD_CC = "CC";
        public const string FIELD_BCC = "BCC";

        #endregion Fields

        /// <summary>
        /// The session that every instance method works through. It is null until Init runs and
        /// null again after Close or LogoffAndClose, and the methods below dereference it without
        /// checking, so Init must have run first.
        /// </summary>
        public Redemption.RDOSession rdoSession;

        /// <summary>
        /// Process-wide session created at most once by CreateFirstRDOSessionFromMainThread. The
        /// constructor only tests it for null to decide whether to invoke the main-thread callback.
        /// </summary>
        static Redemption.RDOSession _firstRDOSession = null;

        public delegate void QueryAbortThread(CancelEventArgs e);

        public delegate void RequestCreateRedemptionObjectOnMainThreadDelegate();
        /// <summary>
        /// Set by the host. When it is set and no first session exists yet, the constructor invokes
        /// it synchronously before creating the instance's own session.
        /// </summary>
        public static RequestCreateRedemptionObjectOnMainThreadDelegate RequestCreateRedemptionObjectOnMainThread = null;
        
        /// <summary>
        /// Configures the DLL paths and creates the shared first session only if none exists yet. A
        /// repeated call keeps the existing session, although setuppaths runs each time.
        /// </summary>
        public static void CreateFirstRDOSessionFromMainThread()
        {
            setuppaths();

            if (_firstRDOSession == null)
            {
                _firstRDOSession = Garrora.RedemptionHelpers.RedemptionLoader.new_RDOSession();
            }

        }

        /// <summary>
        /// Gives the host's main-thread callback a chance to create the static first session, then
        /// always creates this instance's own session through Init.
        /// </summary>
        public GarroraRedemption()
        {
            if ((_firstRDOSession == null) && (RequestCreateRedemptionObjectOnMainThread != null))
            {
                GarroraRedemption.RequestCreateRedemptionObjectOnMainThread.Invoke();
            }
            Init();
        }

        /// <summary>
        /// Drops the reference without logging off, so a later Init creates a fresh session.
        /// </summary>
        public void Close()
        {
            rdoSession = null;
        }

        /// <summary>
        /// Needs an open session. After Close or an earlier call, rdoSession is null and Logoff
        /// throws a NullReferenceException.
        /// </summary>
        public void LogoffAndClose()
        {
            rdoSession.Logoff();
            rdoSession = null;
        }

        /// <summary>
        /// Points the loader at redemption64.dll and redemption.dll in the DLLs folder under the
        /// startup directory and lets the application's bitness choose between them. Both
        /// session-creating methods call it before any new_ call on the loader.
        /// </summary>
        private static void setuppaths()
        {
            string startupPath = System.Windows.Forms.Application.StartupPath;

            // Guarantees a trailing backslash on the startup path before the relative parts are
            // appended.
            if (startupPath.EndsWith("\\") == false)
            {
                startupPath = startupPath + "\\";
            }

            Garrora.RedemptionHelpers.RedemptionLoader.DllLocation64Bit = startupPath + "\\DLLs\\redemption64.dll";
            Garrora.RedemptionHelpers.RedemptionLoader.DllLocation32Bit = startupPath + "\\DLLs\\redemption.dll";
            Garrora.RedemptionHelpers.RedemptionLoader.BitnessOption = Garrora.RedemptionHelpers.RedemptionLoader.eBitnessOption.useApplicationBitness;
        }

        /// <summary>
        /// Creates a session only when none is held, so repeated calls keep the current one and a
        /// call after Close creates a new one.
        /// </summary>
        public void Init()
        {
            if (rdoSession == null)
            {
                setuppaths();

                Redemption.RDOSession tempsesh = Garrora.RedemptionHelpers.RedemptionLoader.new_RDOSession();

                rdoSession = tempsesh;
            }
        }

        /// <summary>
        /// Returns the start folder (optionally) and all folders below it
        /// </summary>
        public List<RDOFolder> TraverseFolders(RDOFolder startFolder, bool includeStartFolder)
        {
            List<RDOFolder> result = new List<RDOFolder>();

            // A null start folder gives an empty list. Otherwise the walk is depth-first
            // pre-order: each folder comes before its descendants, and siblings keep
            // GetFirst/GetNext order. For example, A with children B (which holds C) and D yields
            // A, B, C, D when includeStartFolder is true, and B, C, D when it is false.
            if (startFolder != null)
            {
                if (includeStartFolder == true)
                {
                    result.Add(startFolder);
                }

                RDOFolders subFolders = startFolder.Folders;
                RDOFolder subFolder = subFolders.GetFirst();

                while (subFolder != null)
                {
                    // Recursive calls always include their own folder, so only the top-level start
                    // folder is optional.
                    result.AddRange(TraverseFolders(subFolder, true));

                    subFolder = subFolders.GetNext();
                }
            }

            return result;
        }

        #region OUTLOOK recurrence pattern reading
        // !!!!!!this is all super delicate, if you change anything
        // it will probably BREAK!!!!
        #region Sub Functions

        private byte[] AddByte(byte[] bytes, byte value)
        {
            // Returns a new array one element longer with the old bytes copied and value at the
            // end. The input is not changed, so every caller must reassign the result, as the
            // builder below does.
            byte[] newbytes = new byte[bytes.GetLength(0) + 1];

            for (int i = bytes.GetLowerBound(0); i <= bytes.GetUpperBound(0); i++)
            {
                newbytes[i] = bytes[i];
            }

            newbytes[newbytes.GetLength(0) - 1] = value;

            return newbytes;
        }

        private byte[] AddLong(byte[] bytes, uint value)
        {
            byte[] newbytes = new byte[bytes.GetLength(0) + 4];

            for (int i = bytes.GetLowerBound(0); i <= bytes.GetUpperBound(0); i++)
            {
                newbytes[i] = bytes[i];
            }

            int cnt = newbytes.GetLength(0) - 1;
            // Appends the least significant byte first; for example, 1440 (0x5A0) becomes A0 05 00
            // 00.
            newbytes[cnt - 3] = (byte)(value & 0xFF);
            newbytes[cnt - 2] = (byte)((value & 0xFF00) >> 8);
            newbytes[cnt - 1] = (byte)((value & 0xFF0000) >> 16);
            newbytes[cnt] = (byte)((value & 0xFF000000) >> 24);

            return newbytes;
        }

        private byte[] AddShort(byte[] bytes, UInt16 value)
        {
            byte[] newbytes = new byte[bytes.GetLength(0) + 2];

            for (int i = bytes.GetLowerBound(0); i <= bytes.GetUpperBound(0); i++)
            {
                newbytes[i] = bytes[i];
            }

            int cnt = newbytes.GetLength(0) - 1;
            // Uses the same little-endian order on two bytes; for example, 0x0102 becomes 02 01.
            newbytes[cnt - 1] = (byte)(value & 0xFF);
            newbytes[cnt] = (byte)((value & 0xFF00) >> 8);

            return newbytes;
        }

        #endregion Sub Functions

        /// <summary>
        /// Arrays of different length are unequal, and two empty arrays compare equal. Otherwise it
        /// walks a by i and b by k, both from their lower bounds, and stops at the first differing
        /// byte.
        /// </summary>
        public bool CompareBytes(byte[] a, byte[] b)
        {
            bool same = false;

            if (a.Length == b.Length)
            {
                same = true;
                if (a.Length > 0)
                {
                    int j = a.GetLowerBound(0);
                    int k = b.GetLowerBound(0);
                    for (int i = a.GetLowerBound(0); i <= a.GetUpperBound(0); i++)
                    {
                        if (a[i] != b[k])
                        {
                            same = false;
                            break;
                        }
                        j++;
                        k++;
                    }
                }
            }

            return same;
        }

        /// <summary>
        /// Finds m, the start month's position in an N-month cycle counted from January 1601. It
        /// multiplies 12 mod N by the years since 1601, adds the zero-based month, reduces
        /// everything mod N, and returns the minutes in the first m months of a non-leap year.
        /// Example: N=5 and February 2009 give 12%5=2, 408%5=3, 2*3%5=1, (1+1)%5=2, so January plus
        /// February = 59 days = 84960 minutes. N must not be zero.
        /// </summary>
        private int WeirdMonthlyCalc(int N, DateTime startDate)
        {
            int m = ((12 % N * ((startDate.Year - 1601) % N)) % N + (startDate.Month - 1)) % N;
            int p = 0;
            for (int i = 0; i < m; i++)
            {
                // When N is above 12, m can exceed 12, and i % 12 wraps the month index back to
                // January.
                p = p + DateTime.DaysInMonth(1997/*non leap*/, (i % 12) + 1) * 24 * 60;
            }
            return p;
        }

        /// <summary>
        /// Works like the monthly calculation over an N*12-month cycle. For N=1 the first term
        /// vanishes (12 % 12 = 0), so m is just the zero-based start month; a March start gives 59
        /// days = 84960 minutes.
        /// </summary>
        private int WeirdYearlyCalc(int N, DateTime startDate)
        {
            N = N * 12;
            int m = ((12 % N * ((startDate.Year - 1601) % N)) % N + (startDate.Month - 1)) % N;
            int p = 0;
            for (int i = 0; i < m; i++)
            {
                p = p + DateTime.DaysInMonth(1997/*non leap*/, (i % 12) + 1) * 24 * 60;
            }
            return p;
        }

        #region recurrence pattern structure
        /// <summary>
        /// Input to BuildRecurrenceStateBytes. Its flags are checked in a fixed order rather than
        /// being exclusive: the first true Basic flag picks the frequency, and DailyN,
        /// MonthlyEveryNMonthsByOccurrence and YearlyByOccurrence pick the refined pattern.
        /// StartTime and EndTime supply the times of day. Exceptions must be a non-null list,
        /// because the builder sorts and counts it.
        /// </summary>
        public class OutlookRecurrenceContainer
        {
            public DateTime StartDate;
            public DateTime EndDate;
            public DateTime StartTime;
            public DateTime EndTime;
            public bool EndByDate;
            public bool EndByOccurrences;
            /// <summary>
            /// Written as the count long for both the end-by-date and the end-by-occurrences kinds.
            /// </summary>
            public int EndByOccurrencesN;
            public bool EndNever;
            public bool BasicDaily;
            public bool BasicWeekly;
            public bool BasicMonthly;
            public bool BasicYearly;
            public bool DailyN; //regenerating
            public bool DailyEveryWeekday; //regenerating
            public bool WeeklyEveryNWeeks;
            public bool MonthlyEveryNMonthsByOccurrence;
            public bool YearlyByOccurrence;
            public int MonthOfYear;
            public int DayOfTheMonth;
            /// <summary>
            /// Written unchanged for the weekly pattern and for the monthly and yearly
            /// by-occurrence patterns.
            /// </summary>
            public int DaysOfWeekMask;
            /// <summary>
            /// Interval used as a modulus in the daily-N and weekly offsets and in the month
            /// helpers, so it must be non-zero for those patterns.
            /// </summary>
            public int N;
            /// <summary>
            /// Written unchanged as the last pattern value of the monthly and yearly by-occurrence
            /// forms.
            /// </summary>
            public int Occurrence;
            public List<OutlookException> Exceptions;
        }

        /// <summary>
        /// One exception to the series. StartDate orders the list and gives the original day. The
        /// Changed fields are written only when Deletion is false.
        /// </summary>
        public class OutlookException
        {
            /// <summary>
            /// This is the invite that will satisfy the outlook client
            /// </summary>
            public DateTime StartDate;

            /// <summary>
            /// Start time to be set on invite
            /// </summary>
            public DateTime StartDateAndTime;

            /// <summary>
            /// Start date where the times have changed
            /// </summary>
            public DateTime ChangedStartDateAndTime;

            /// <summary>
            /// End date where the times have changed
            /// </summary>
            public DateTime ChangedEndDateAndTime;

            /// <summary>
            /// If this beolean is true, Changed stary and end dates are ignored and the event on the Date will be deleted
            /// </summary>
            public bool Deletion;
        }
        #endregion recurrence pattern structure

        #region BuildRecurrenceStateBytes

        /// <summary>
        /// Returns the byte array that TESTSETRECURRENCE assigns to the recurrence named property.
        /// Fields are appended in a fixed order, most as four-byte little-endian values, and a
        /// section whose flags are all false writes nothing, which shifts every later byte. It
        /// sorts recurrenceInfo.Exceptions in place, so the caller's list order changes.
        /// </summary>
        public byte[] BuildRecurrenceStateBytes(OutlookRecurrenceContainer recurrenceInfo)
        {
            byte[] or = new byte[0];

            // Fixed leading bytes, written unchanged for every pattern.
            or = AddByte(or, 0x04);
            or = AddByte(or, 0x30);
            or = AddByte(or, 0x04);
            or = AddByte(or, 0x30);

            #region Frequency
            // The first true flag in daily, weekly, monthly, yearly order decides the single
            // frequency byte; if all four are false, no byte is written.
            if (recurrenceInfo.BasicDaily)
            {
                or = AddByte(or, 0x0A);
            }
            else if (recurrenceInfo.BasicWeekly)
            {
                or = AddByte(or, 0x0B);
            }
            else if (recurrenceInfo.BasicMonthly)
            {
                or = AddByte(or, 0x0C);
            }
            else if (recurrenceInfo.BasicYearly)
            {
                or = AddByte(or, 0x0D);
            }
            #endregion Frequency

            #region Pattern Type
            //its ok to call a pattern basic, when it does not have to be
            //the only time it really has to be basic is daily everyday, and weekly everyweek
            //the 0x3 pattern type and the basic has to match, for example weekly and every N weeks will not work because weekly would have to be basic
            or = AddByte(or, 0x20);

            // Pattern type long. DailyN is tested first, so daily-every-N gets 0 instead of the 1
            // of plain daily. The by-occurrence flags are tested before the plain monthly and
            // yearly flags, so they get 3 instead of 2.
            if (recurrenceInfo.DailyN)
            {
                or = AddLong(or, 0x00);
            }
            else if (recurrenceInfo.BasicDaily || (recurrenceInfo.BasicWeekly))
            {
                or = AddLong(or, 0x01);
            }
            else if (recurrenceInfo.MonthlyEveryNMonthsByOccurrence)
            {
                or = AddLong(or, 0x03);
            }
            else if (recurrenceInfo.BasicMonthly)
            {
                or = AddLong(or, 0x02);
            }
            else if (recurrenceInfo.YearlyByOccurrence)
            {
                or = AddLong(or, 0x03);
            }
            else if (recurrenceInfo.BasicYearly)
            {
                or = AddLong(or, 0x02);
            }
            #endregion Pattern Type

            #region Recurrence Pattern
            // The first long is the start day's offset, in minutes, within the N-day cycle counted
            // from 1601-01-01. With N=2, a start 7 days after the base gives 7 % 2 = 1 and writes
            // 1440, and a start 8 days after gives 0. The next long is N days in minutes, 2880 for
            // N=2.
            if (recurrenceInfo.BasicDaily && recurrenceInfo.DailyN)
            {
                TimeSpan diff = recurrenceInfo.StartTime.Date - new DateTime(1601, 1, 1);
                //basic tied to N days
                int firstDay = Convert.ToInt32(Convert.ToInt64(Math.Floor(diff.TotalDays)) % (long)recurrenceInfo.N);
                or = AddLong(or, (uint)(1440 * firstDay));

                or = AddLong(or, (uint)(recurrenceInfo.N * 24 * 60));
                or = AddLong(or, 0);
            }
            else if (recurrenceInfo.BasicDaily) //everyday
            {
                //this is one of the only absolute ones
                or = AddLong(or, 8640);
                or = AddLong(or, 1);
                or = AddLong(or, 0);
                or = AddLong(or, 62);
            }
            else if (recurrenceInfo.BasicWeekly)
            {
                //seems to be WEEK START DATE, count full weeks off of 1/1/1601
                //then multiply by 7ish
                TimeSpan diff = recurrenceInfo.StartTime.Date - new DateTime(1601, 1, 1);
                // Counts whole weeks since 1601-01-01 minus one, takes that modulo N, and converts
                // it to minutes plus a fixed 8640. Example: 20 days gives floor(20/7)=2, minus 1 =
                // 1, and with N=2 firstWeek is 1, so the value written is 1*7*1440+8640 = 18720.
                // The interval is then written as N itself, in weeks.
                long fullWeekSinceStartDateOf1601 = Convert.ToInt64(Math.Floor((double)diff.TotalDays / 7)) - 1;
                long firstWeek = fullWeekSinceStartDateOf1601 % (long)recurrenceInfo.N;

                or = AddLong(or, (uint)((firstWeek * 7 * 1440) + 8640));
                or = AddLong(or, (uint)recurrenceInfo.N);
                or = AddLong(or, 0);
                or = AddLong(or, (uint)recurrenceInfo.DaysOfWeekMask);
            }
            else if (recurrenceInfo.BasicMonthly && recurrenceInfo.MonthlyEveryNMonthsByOccurrence)
            {
                // Monthly by occurrence writes the offset from WeirdMonthlyCalc, the interval N in
                // months, a zero long, the weekday mask and the occurrence number.
                or = AddLong(or, (uint)WeirdMonthlyCalc(recurrenceInfo.N, recurrenceInfo.StartDate));
                or = AddLong(or, (uint)recurrenceInfo.N);
                or = AddLong(or, 0);
                or = AddLong(or, (uint)recurrenceInfo.DaysOfWeekMask);
                or = AddLong(or, (uint)recurrenceInfo.Occurrence);
            }
            else if (recurrenceInfo.BasicMonthly)
            {
                //find total minutes between month of base date and jan of base datemonth/N
                //you want to know what months the pattern month (ie. first of every 4th month 3/5/3/2007 (month,date,N,year)) will occur on
                //this warrents some weird calculations
                //we are lucky that we are tied to 4 year patterns

                or = AddLong(or, (uint)WeirdMonthlyCalc(recurrenceInfo.N, recurrenceInfo.StartDate));
                or = AddLong(or, (uint)recurrenceInfo.N);
                or = AddLong(or, 0);
                // The plain monthly form ends with the day of the month instead of the weekday
                // mask and occurrence.
                or = AddLong(or, (uint)recurrenceInfo.DayOfTheMonth);
            }
            else if (recurrenceInfo.BasicYearly && recurrenceInfo.YearlyByOccurrence)
            {
                int minutes = 0;
                for (int i = 1; i < recurrenceInfo.MonthOfYear; i++)
                {
                    minutes = minutes + DateTime.DaysInMonth(1997/*non leap*/, i) * 24 * 60;
                }

                or = AddLong(or, (uint)(WeirdYearlyCalc(recurrenceInfo.N, recurrenceInfo.StartDate)));

                // The interval is written in months, so every year is 12 and every second year is
                // 24. The offset comes from WeirdYearlyCalc on StartDate's month.
                or = AddLong(or, (uint)(12 * recurrenceInfo.N));
                or = AddLong(or, 0);
                or = AddLong(or, (uint)recurrenceInfo.DaysOfWeekMask);
                or = AddLong(or, (uint)recurrenceInfo.Occurrence);
            }
            else if (recurrenceInfo.BasicYearly)
            {
                int minutes = 0;
                for (int i = 1; i < recurrenceInfo.MonthOfYear; i++)
                {
                    minutes = minutes + DateTime.DaysInMonth(1997/*non leap*/, i) * 24 * 60;
                }

                or = AddLong(or, (uint)(WeirdYearlyCalc(recurrenceInfo.N, recurrenceInfo.StartDate)));

                or = AddLong(or, (uint)(12 * recurrenceInfo.N));
                or = AddLong(or, 0);
                // Like plain monthly, the plain yearly form ends with DayOfTheMonth.
                or = AddLong(or, (uint)recurrenceInfo.DayOfTheMonth);
            }
            #endregion Recurrence Pattern

            #region End of Recurrence
            // Writes a four-byte marker whose first byte depends on the end kind, then a long. If
            // no end flag is set, nothing is written here.
            if (recurrenceInfo.EndNever)
            {
                or = AddByte(or, 0x23);
                or = AddByte(or, 0x20);
                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);

                // this may not be what this does, but this is the only
                // value ive ever seen here
                or = AddLong(or, 0x0A);
            }
            else if (recurrenceInfo.EndByDate)
            {
                or = AddByte(or, 0x21);
                or = AddByte(or, 0x20);
                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);
                or = AddLong(or, (uint)recurrenceInfo.EndByOccurrencesN);
            }
            else if (recurrenceInfo.EndByOccurrences)
            {
                or = AddByte(or, 0x22);
                or = AddByte(or, 0x20);
                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);
                or = AddLong(or, (uint)recurrenceInfo.EndByOccurrencesN);
            }
            #endregion End of Recurrence

            #region Exceptions
            // A zero long comes first, then the total exception count and each original StartDate
            // in minutes, deleted and modified alike.
            or = AddLong(or, 0x00);
            // Sorting in place makes both the full list and the modified-only lists below come out
            // in ascending start order.
            recurrenceInfo.Exceptions.Sort((a, b) => a.StartDate.CompareTo(b.StartDate));

            or = AddLong(or, (uint)recurrenceInfo.Exceptions.Count);
            foreach (OutlookException exp in recurrenceInfo.Exceptions)
            {
                or = AddLong(or, WeirdTime(exp.StartDate));
            }

            //add those with changed times
            or = AddLong(or, (uint)recurrenceInfo.Exceptions.FindAll(o => o.Deletion == false).Count);

            // For modified exceptions only, writes the changed start, with its time dropped by
            // .Date, as minutes since 1601.
            foreach (OutlookException exp in recurrenceInfo.Exceptions.FindAll(o => o.Deletion == false))
            {
                or = AddLong(or, WeirdTime(exp.ChangedStartDateAndTime.Date));
            }
            #endregion Exceptions

            //and the repeat until

            or = AddLong(or, WeirdTime(recurrenceInfo.StartDate));

            // After the series start date in minutes comes the end value. EndByDate and
            // EndByOccurrences both write EndDate in minutes, EndNever writes four fixed bytes,
            // and no end flag writes nothing.
            if (recurrenceInfo.EndByDate)
            {
                or = AddLong(or, WeirdTime(recurrenceInfo.EndDate));
            }
            else if (recurrenceInfo.EndNever)
            {
                or = AddByte(or, 0xDF);
                or = AddByte(or, 0x80);
                or = AddByte(or, 0xE9);
                or = AddByte(or, 0x5A);
            }
            else if (recurrenceInfo.EndByOccurrences)
            {
                or = AddLong(or, WeirdTime(recurrenceInfo.EndDate));
            }

            #region Time to Create
            // Two fixed four-byte groups follow, unchanged for every pattern.
            or = AddByte(or, 0x06);
            or = AddByte(or, 0x30);
            or = AddByte(or, 0x00);
            or = AddByte(or, 0x00);
            #endregion Time to Create

            #region Time to Create the Invitation
            or = AddByte(or, 0x09);
            or = AddByte(or, 0x30);
            or = AddByte(or, 0x00);
            or = AddByte(or, 0x00);
            #endregion Time to Create Invitation

            #region Appointment Duration
            //will data hate me if the appointment starts around midnight and is several hours long?
            //probably, but there will likely only be one of these
            TimeSpan diff2 = recurrenceInfo.EndTime.Date - recurrenceInfo.StartTime.Date;
            // The start is minutes past midnight of StartTime. The end adds whole days between the
            // two dates' day parts, so an end on a later day exceeds 1440. Example: 07:34 to 17:36
            // on the same day writes 454 and 1056, and an end at 01:00 the next day writes 1500.
            int daysDiff = Convert.ToInt32(Math.Floor(diff2.TotalDays));
            or = AddLong(or, (uint)((recurrenceInfo.StartTime.Hour * 60) + (recurrenceInfo.StartTime.Minute)));
            or = AddLong(or, (uint)((daysDiff * 24 * 60) + (recurrenceInfo.EndTime.Hour * 60) + (recurrenceInfo.EndTime.Minute)));
            #endregion Appointment Duration

            #region Start Date/Time Calcs ~ for each change in time
            // The modified-exception count is written as a two-byte value. Each modified exception
            // then gets its changed start, changed end and original start with time, all in
            // minutes, followed by a zero short.
            or = AddShort(or, (UInt16)recurrenceInfo.Exceptions.FindAll(o => o.Deletion == false).Count);
            foreach (OutlookException exp in recurrenceInfo.Exceptions.FindAll(o => o.Deletion == false))
            {
                //the start and end time calcs are the same way here
                or = AddLong(or, WeirdTime(exp.ChangedStartDateAndTime));
                or = AddLong(or, WeirdTime(exp.ChangedEndDateAndTime));

                or = AddLong(or, WeirdTime(exp.StartDateAndTime));
                or = AddShort(or, 00);
            }
            #endregion Start Date/Time Calcs ~ for each change in time

            #region Wrapping it Up

            // With modified exceptions, the tail is four zero bytes, one 12-byte block starting
            // with 0x04 per modified exception, and four more zero bytes; two modified exceptions
            // therefore add 4+24+4 = 32 bytes. Without them, the tail is eight zero bytes.
            if (recurrenceInfo.Exceptions.FindAll(o => o.Deletion == false).Count > 0)
            {
                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);

                int v = 1;
                while (v <= recurrenceInfo.Exceptions.FindAll(o => o.Deletion == false).Count)
                {
                    or = AddByte(or, 0x04);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    or = AddByte(or, 0x00);
                    v++;
                }

                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);
                or = AddByte(or, 0x00);
            }
            else
            {
                or = AddLong(or, 0x00);
                or = AddLong(or, 0x00);
            }

            #endregion Wrapping it Up

            return or;
        }
        #endregion BuildRecurrenceStateBytes

        /// <summary>
        /// Inverse of WeirdTime: turns minutes after 1601-01-01 back into a DateTime, so 1440 gives
        /// 1601-01-02.
        /// </summary>
        private DateTime NormalTime(uint w)
        {
            DateTime basedate = new DateTime(1601, 1, 1);
            basedate = basedate.AddMinutes(w);
            return basedate;
        }

        /// <summary>
        /// Returns whole minutes since 1601-01-01, with any seconds dropped by the cast; 1601-01-02
        /// 06:00 gives 1800. The date's Kind is ignored, and dates before the base would give a
        /// negative value before the uint cast.
        /// </summary>
        private uint WeirdTime(DateTime d)
        {
            DateTime basedate = new DateTime(1601, 1, 1);
            return (uint)(d - basedate).TotalMinutes;
        }
        #endregion OUTLOOK recurrence pattern reading


        /// <summary>
        /// Test routine: writes a fixed recurrence (every second day) onto the appointments
        /// with the subject "WORKING3e" in the given folder and saves them.
        /// </summary>
        /// <param name="storeEntryID">The outlook entry ID of the store</param>
        /// <param name="folderEntryID">The outlook entry ID of the folder</param>
        public void TESTSETRECURRENCE(string storeEntryID, string folderEntryID)
        {
            // Matches the store by exact entry ID string comparison; every matching store is
            // processed.
            foreach (Redemption.RDOStore store in rdoSession.Stores)
            {
                if (store.EntryID == storeEntryID)
                {
                    Redemption.RDOFolder folder;
                    folder = store.GetFolderFromID(folderEntryID);

                    if (folder.Items.Count > 0)
                    {
                        // Items are indexed from 1, and Count is re-read on each pass.
                        for (int i = 1; i <= folder.Items.Count; i++)
                        {

                            if (folder.Items.Item(i).Subject == "WORKING3e")
                            {
                                //start date and endDate to start and stop the pattern
                                //startTime and end Time to set the interval
                                //bool control daily, weekly, monthly, yearly settings

                                int returnprocess = 1;
                                // The safe wrapper around the found appointment reads and writes
                                // raw named properties through its indexer.
                                Redemption.SafeAppointmentItem recItem = Garrora.RedemptionHelpers.RedemptionLoader.new_SafeAppointmentItem();

                                Redemption.RDOAppointmentItem foundAppOnRecurringItem = (Redemption.RDOAppointmentItem)folder.Items.Item(i);

                                recItem.Item = foundAppOnRecurringItem;

                                int ptypeBinary = 0x0102;
                                int ptypeTime = 0x0040;
                                int ptypeBoolean = 0x000B;
                                int ptypeInteger = 0x0003;
                                int ptypeString = 0x001F;

                                // Each tag is the ID returned for a property-set GUID and numeric
                                // lid, OR-ed with the property type so that the indexer reads and
                                // writes that type.
                                int idRecurMessageByteArray = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33302/*lid*/) | ptypeBinary;
                                int idStartDate = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33293/*lid*/) | ptypeTime;
                                int idEndDate = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33294/*lid*/) | ptypeTime;
                                int idAppStartDate = recItem.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 34070/*lid*/) | ptypeTime;
                                int idAppEndDate = recItem.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 34071/*lid*/) | ptypeTime;
                                int idClipStart = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33333/*lid*/) | ptypeTime;
                                int idClipEnd = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33334/*lid*/) | ptypeTime;
                                int idIsRecurring = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33315/*lid*/) | ptypeBoolean;
                                int idRecurrenceType = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33329/*lid*/) | ptypeInteger;
                                int idRecurrencePattern = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33330/*lid*/) | ptypeString;
                                int idDuration = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33299/*lid*/) | ptypeInteger;
                                int idApptReplyTime = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 34064/*lid*/) | ptypeInteger;
                                int idBusyStatus = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33285/*lid*/) | ptypeInteger;
                                int idSendRecipientReplyToOrganizer = recItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33285/*lid*/);
                                int idPrivate = recItem.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 34054/*lid*/) | ptypeBoolean;

                                // Fixed test values: the series runs every second day, and one
                                // occurrence lasts from 07:34 to 17:36 on the start day.
                                DateTime tSD = new DateTime(2009, 2, 2);
                                DateTime tED = new DateTime(2010, 11, 27);

                                DateTime tST = new DateTime(2009, 2, 2);
                                DateTime tET = new DateTime(2010, 11, 29);

                                DateTime tSDT = tSD.AddHours(7).AddMinutes(34);
                                DateTime tEDT = tSD.AddHours(17).AddMinutes(36);

                                List<OutlookException> exceps = new List<OutlookException>();

                                OutlookRecurrenceContainer recurrence = new OutlookRecurrenceContainer
                                {
                                    StartDate = tSD,
                                    EndDate = tED,
                                    StartTime = tSDT,
                                    EndTime = tEDT,
                                    Exceptions = exceps,
                                    BasicDaily = true,
                                    DailyN = true,
                                    N = 2,
                                };

                                if (returnprocess != 0)
                                {
                                    recItem[idIsRecurring] = true;
                                    //set on the "model"
                                    if (recurrence.BasicDaily)
                                    {
                                        recItem[idRecurrenceType] = 1;
                                    }
                                    else if (recurrence.BasicWeekly)
                                    {
                                        recItem[idRecurrenceType] = 2;
                                    }
                                    else if (recurrence.BasicMonthly)
                                    {
                                        recItem[idRecurrenceType] = 3;
                                    }
                                    else if (recurrence.BasicMonthly)
                                    {
                                        recItem[idRecurrenceType] = 4;
                                    }
                                }

                                recItem[idBusyStatus] = 3;

                                RDOAppointmentItem recItemModel = (RDOAppointmentItem)recItem.Item;
                                recItemModel.Importance = (int)OlImportance.olImportanceHigh;

                                //set normal settings
                                recItem[idPrivate] = true;
                                recItem[idApptReplyTime] = 369;

                                // The same start and end date-times go to both property pairs,
                                // while the clip pair gets the date-only bounds.
                                recItem[idStartDate] = tSDT;
                                recItem[idEndDate] = tEDT;
                                recItem[idAppStartDate] = tSDT;
                                recItem[idAppEndDate] = tEDT;

                                recItem[idClipStart] = tST;
                                recItem[idClipEnd] = tET;

                                // Duration in minutes; for the test values it is 1056 - 454 = 602.
                                recItem[idDuration] = (tEDT - tSDT).TotalMinutes;

                                recItemModel.ReminderSet = true;
                                recItemModel.ReminderMinutesBeforeStart = 21;

                                if (returnprocess != 0)
                                {
                                    // The recurrence bytes are built from the same container that
                                    // chose the recurrence type above, so the two agree.
                                    recItem[idRecurMessageByteArray] = BuildRecurrenceStateBytes(recurrence);
                                }

                                //save it so it can be sent on saving
                                RDOMail recItemModelMM = (RDOMail)recItem.Item;
                                // All property changes above are persisted only by this Save, made
                                // through the RDOMail view of the item.
                                recItemModelMM.Save();
                            }
                        }// for i
                    }
                }
            }
        }

        /// <summary>
        /// Returns APPOINTMENTS in a given folder where the appointments have
        /// start and date times that lie within the given date range
        /// </summary>
        /// <param name="storeEntryID">The outlook entry ID the for which store</param>
        /// <param name="folderEntryID">The outlook entry ID of the folder</param>
        /// <param name="fromDate">from, the from date</param>
        /// <param name="toDate">To, the to date</param>
        /// <returns></returns>
        public List<RDOAppointmentItem> GetAppointments(string storeEntryID, string folderEntryID, DateTime fromDate, DateTime toDate)
        {
            List<RDOAppointmentItem> appointments = new List<RDOAppointmentItem>();

            // Every store with a matching entry ID is scanned. Results are appended to one list
            // across stores.
            foreach (Redemption.RDOStore store in rdoSession.Stores)
            {
                if (store.EntryID == storeEntryID)
                {
                    Redemption.RDOFolder folder = null;
                    folder = store.GetFolderFromID(folderEntryID);


                    // Empty folders are skipped without creating a table.
                    if (folder.Items.Count > 0)
                    {
                        MAPITable table = Garrora.RedemptionHelpers.RedemptionLoader.new_MAPITable();

                        // The finally releases the table whether or not reading rows throws.
                        try
                        {
                            table.Item = folder.Items;

                            int propVarTypeTime = 0x0040;
                            int propVarTypeBoolean = 0x000B;
                            int propTagLongTermEntryIdFromTable = 0x66700102;

                            Redemption.SafeAppointmentItem testItem = Garrora.RedemptionHelpers.RedemptionLoader.new_SafeAppointmentItem();
                            testItem.Item = folder.Items[1];
                            // Column order matters: position 0 is the long-term entry ID, followed
                            // by the named start date, the end date and the recurring flag,
                            // matching the i == 0 to 3 cases in the row loop.
                            int[] cols
                                = new int[]{propTagLongTermEntryIdFromTable,
                        (folder.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33293) | propVarTypeTime),
                        (folder.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33294) | propVarTypeTime),
                        (folder.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33315) | propVarTypeBoolean)};


                            //got to be better than this but were gonna go with it
                            table.Columns = cols;
                            object[] row = null;
                            table.GoToFirst();

                            
                            // goodToSet forces the first GetRow. After that the loop continues
                            // while the last row was not null, so a null row ends it.
                            bool goodToSet = true;
                            while ((row != null) || (goodToSet))
                            {
                                goodToSet = false;
                                row = (object[])table.GetRow();
                                if (row != null)
                                {
                                    DateTime? apptStartDate = null;
                                    DateTime? apptEndDate = null;
                                    string entryID = "";
                                    bool apptIsRecurring = false;

                                    for (int i = row.GetLowerBound(0); i <= row.GetUpperBound(0); i++)
                                    {
                                        object obj = row[i];

                                        // The binary entry ID arrives as an object array of bytes
                                        // and is turned into uppercase hex; {0x0A, 0xFF} gives
                                        // "0AFF". If it is not an array, the column loop stops,
                                        // leaving both dates null and the recurring flag false, so
                                        // the row is not selected.
                                        if (i == 0) //entryID is a byte array, its an object array here
                                        {
                                            if ((obj is object[]) == false)
                                            {
                                                break;
                                            }

                                            string binAsHex = "";
                                            foreach (object ob in (object[])obj)
                                            {
                                                binAsHex = binAsHex + ((byte)ob).ToString("X2");
                                            }

                                            entryID = binAsHex;
                                        }
                                        else if (i == 1)
                                        {
                                            apptStartDate = (DateTime)obj;
                                        }
                                        else if (i == 2)
                                        {
                                            apptEndDate = (DateTime)obj;
                                        }
                                        else if (i == 3)
                                        {
                                            apptIsRecurring = (bool)obj;
                                        }
                                    }

                                    bool processappointments = false;
                                    // Recurring items are always selected, whatever their dates.
                                    // Other items qualify inclusively if they span the range,
                                    // start in it or end in it; for 1–10 March, an item from 28
                                    // February to 2 March qualifies by its end. Null dates make
                                    // every lifted comparison false.
                                    if (apptIsRecurring)
                                    {
                                        processappointments = true;
                                    }
                                    else if (((apptStartDate < fromDate) && (apptEndDate > toDate)) ||
                                        ((apptStartDate >= fromDate) && (apptStartDate <= toDate)) ||
                                        ((apptEndDate >= fromDate) && (apptEndDate <= toDate)))
                                    {
                                        processappointments = true;
                                    }

                                    if (processappointments == true)
                                    {
                                        // The item is reopened by its hex entry ID in the same
                                        // store, and a null result is skipped.
                                        RDOMail mailItem = this.rdoSession.GetMessageFromID(entryID, store.EntryID);

                                        if (mailItem != null)
                                        {
                                            appointments.Add((RDOAppointmentItem)mailItem);
                                        }
                                    }

                                }
                            }
                        }
                        finally
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(table);
                        }
                    }
                }
            }
            return appointments;
        }

        /// <summary>
        /// Returns the Redemption appointmentitem for the
        /// outlook entry ID
        /// </summary>
        public RDOAppointmentItem GetAppointment(RDOStore store, RDOFolder folder, string entryID)
        {
            RDOAppointmentItem appointment = null;

            // Only COM errors whose message contains MAPI_E_INVALID_ENTRYID or MAPI_E_NOT_FOUND
            // become a null result; all other COM errors are rethrown. The store is used only for
            // its entry ID.
            try
            {
                appointment = (RDOAppointmentItem)rdoSession.GetMessageFromID(entryID, store.EntryID);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if ((ex.Message.Contains("MAPI_E_INVALID_ENTRYID") == false) &&
                    (ex.Message.Contains("MAPI_E_NOT_FOUND") == false))
                {
                    throw ex;
                }
            }

            return appointment;
        }

        public RDOFolder GetFolderByID(string folderID, RDOStore store)
        {
            return store.GetFolderFromID(folderID);
        }

        /// <summary>
        /// Linear search over the session's stores that returns the first exact entry ID match, or
        /// null if none matches.
        /// </summary>
        public RDOStore GetStoreByID(string storeEntryID)
        {
            foreach (Redemption.RDOStore store in rdoSession.Stores)
            {
                if (store.EntryID == storeEntryID)
                {
                    return store;
                }
            }

            return null;
        }

        public RDOAppointmentItem GetAppointment(string storeEntryID, string folderEntryID, string entryID)
        {
            RDOAppointmentItem appointment = null;

            try
            {
                // Same lookup and error handling as the other overload, with the store entry ID
                // passed directly.
                appointment = (RDOAppointmentItem)rdoSession.GetMessageFromID(entryID, storeEntryID);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if ((ex.Message.Contains("MAPI_E_INVALID_ENTRYID") == false) &&
                    (ex.Message.Contains("MAPI_E_NOT_FOUND") == false))
                {
                    throw ex;
                }
            }

            return appointment;
        }

        /// <summary>
        /// Reads only the first account, since the collection is 1-based. Exchange and MAPI
        /// accounts give their Name, LDAP gives UserName, and HTTP, IMAP and POP3 give
        /// ReplyAddress. Any other type leaves "unknown".
        /// </summary>
        public string GetDefaultReplyAddress()
        {
            string replyAddress = "unknown";
            switch (rdoSession.Accounts[1].AccountType)
            {
                case rdoAccountType.atExchange:
                    replyAddress = ((RDOMAPIAccount)rdoSession.Accounts[1]).Name;
                    break;
                case rdoAccountType.atHTTP:
                    replyAddress = ((RDOHTTPAccount)rdoSession.Accounts[1]).ReplyAddress;
                    break;
                case rdoAccountType.atIMAP:
                    replyAddress = ((RDOIMAPAccount)rdoSession.Accounts[1]).ReplyAddress;
                    break;
                case rdoAccountType.atLDAP:
                    replyAddress = ((RDOLDAPAccount)rdoSession.Accounts[1]).UserName;
                    break;
                case rdoAccountType.atMAPI:
                    replyAddress = ((RDOMAPIAccount)rdoSession.Accounts[1]).Name;
                    break;
                case rdoAccountType.atPOP3:
                    replyAddress = ((RDOPOP3Account)rdoSession.Accounts[1]).ReplyAddress;
                    break;
            }
            return replyAddress;
        }

        /// <summary>
        /// Sends the body as HTML by default.
        /// </summary>
        public string SendEmail(string subject, string contents, string emailAddress, System.Net.Mail.Attachment attachment)
        {
            return SendEmail(subject, contents, emailAddress, attachment, true);
        }

        /// <summary>
        /// Wraps the single address and the optional attachment into lists, then sends with no CC,
        /// no BCC and no signature.
        /// </summary>
        public string SendEmail(string subject, string contents, string emailAddress, System.Net.Mail.Attachment attachment, bool ContentHTML)
        {
            List<string> addresses = new List<string>();
            addresses.Add(emailAddress);

            List<string> CC = new List<string>();
            List<string> BCC = new List<string>();

            List<System.Net.Mail.Attachment> attachments = new List<System.Net.Mail.Attachment>();
            if (attachment != null)
            {
                attachments.Add(attachment);
            }

            return SendEmail(subject, contents, addresses, CC, BCC, attachments, ContentHTML, false);
        }

        /// <summary>
        /// Builds and sends one message through the session. The message class, signature choice
        /// and read-receipt flag all come from settings, and the method returns the sent item's
        /// entry ID.
        /// </summary>
        public string SendEmail(string subject, string contents, List<string> emailAddresses, List<string> CC, List<string> BCC, List<System.Net.Mail.Attachment> attachments, bool ContentHTML, bool usingSignature)
        {
            string strOutlook = "IPM.Mail";
            if (Settings.Outlook.SendAsNote)
            {
                strOutlook = "IPM.Note";
            }

            // The new message is created in the default Outbox folder with the chosen message
            // class.
            Redemption.RDOMail mail = rdoSession.GetDefaultFolder(Redemption.rdoDefaultFolders.olFolderOutbox).Items.Add(strOutlook);

            string signature = "";
            if (usingSignature)
            {
                Garrora.Email.OutlookSignatureHelper inf = new Garrora.Email.OutlookSignatureHelper();
                Garrora.Email.OutlookSignature SignatureToUse = inf.GetSignature(Settings.Outlook.SignatureToUse);
                if (SignatureToUse != null)
                {
                    foreach (Garrora.Email.SignatureFileLocation attachmentRedemp in SignatureToUse.SignatureLocations)
                    {
                        // Only signature files that exist on disk are attached by value, and the
                        // mail is saved after each one.
                        if (File.Exists(attachmentRedemp.FileAndLocation))
                        {
                            mail.Attachments.Add(attachmentRedemp.FileAndLocation, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, 0);
                            mail.Save();
                        }
                    }

                    // The signature's HTML text is appended to both the plain body and the HTML
                    // body below.
                    signature = SignatureToUse.HTMLContents;
                }
            }

            foreach (string emailAddress in emailAddresses)
            {
                // Each address is trimmed and used as both the display name and the address.
                mail.Recipients.AddEx(emailAddress.Trim(), emailAddress.Trim(), Redemption.rdoAddressType.atEmail1,
                    Redemption.rdoMailRecipientType.olTo);
            }

            foreach (string emailAddress in CC)
            {
                mail.Recipients.AddEx(emailAddress.Trim(), emailAddress.Trim(), Redemption.rdoAddressType.atEmail1,
                    Redemption.rdoMailRecipientType.olCC);
            }

            foreach (string emailAddress in BCC)
            {
                mail.Recipients.AddEx(emailAddress.Trim(), emailAddress.Trim(), Redemption.rdoAddressType.atEmail1,
                    Redemption.rdoMailRecipientType.olBCC);
            }

            // Recipients are resolved once, after all three lists have been added.
            mail.Recipients.ResolveAll();
            mail.Subject = subject;
            mail.ReadReceiptRequested = Settings.Email.AddReadRecieiptToOutboundEmails;
            // Body gets the contents plus the signature. With ContentHTML, HTMLBody is then set as
            // well, with the signature wrapped in a paragraph.
            mail.Body = contents + signature;

            if (ContentHTML)
            {
                mail.HTMLBody = contents + "<p>" + signature + "</p>";
            }

            // i is the 1-based position passed to Attachments.Add. It also names the attachment,
            // for example "Attachment 2", until FileName and DisplayName replace that with
            // attachment.Name.
            int i = 1;
            if (attachments != null)
            {

                foreach (System.Net.Mail.Attachment attachment in attachments)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The stream is copied from its current position into memory so its bytes
                        // can be passed as an array.
                        attachment.ContentStream.CopyTo(ms);
                        Redemption.RDOAttachment attachment_New = mail.Attachments.Add(ms.ToArray(), OlAttachmentType.olByValue, i, "Attachment " + i.ToString());

                        attachment_New.FileName = attachment.Name;
                        attachment_New.DisplayName = attachment.Name;
                    }
                    i++;
                }
            }

            mail.Send();

            // The entry ID is read after Send.
            return mail.EntryID;
        }
    }
}
