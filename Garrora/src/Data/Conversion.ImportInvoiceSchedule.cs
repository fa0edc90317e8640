/*
 * Converts each v3 invoice schedule row into a v4 recurring item that points at a v4 invoice. The
 * row count and the reader are opened on the v3 connection, and then the context is switched to v4
 * for all the work done inside the loop. For each row, FrequencyType picks which recurrence fields
 * a fresh Builder receives, and StartDate supplies the day number, the weekday, the week of the
 * month and the month name. Every row, whatever its type, is then linked to the invoice and
 * customer and passed to RunConversion under its v3 table and ID.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Core;

namespace Garrora.Data
{
    public partial class Conversion
    {

        /// <summary>
        /// Counts the date's weekday among the same weekdays of its month: days 1 to 7 give 1,
        /// days 8 to 14 give 2, and so on. For example, Wed 10th is the second Wednesday.
        /// </summary>
        public static int GetWeekOfMonth(DateTime date)
        {
            // Integer division truncates, so results run from 1 for day 1 to 5 for days 29 to 31;
            // for example, day 29 gives 28 / 7 + 1 = 5.
            return (date.Day - 1) / 7 + 1;
        }

        /// <summary>
        /// Copies each v3 InvSchedule row into a v4 RecurringItem linked to the v4 invoice made
        /// from its invoice template.
        /// </summary>
        public void ImportInvoiceSchedule()
        {
            List<LastInvoiceScheduleDate> srdsToProcess = new List<LastInvoiceScheduleDate>();

            string Table = "InvSchedule";
            string ClassificationTableName = "RecurringItem";
            string TaskMessagePrefix = "Invoice Schedule";
            string SQLStart = "from " + Table;
            string SQL = "select * " + SQLStart;
            int count = 0;

            // The count must run while v3 is current, because the same statement on v4 would count
            // the wrong table.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            int totalcount = Sql.ExecuteGetFirstValue("select count(*) " + SQLStart).Value ;

            // The first progress report carries count 0 and the bare table name before any row is
            // read.
            if (_callback != null)
                _callback(count, totalcount, Table);
            int Id;

            DbConnection conn = null;
            // The connection comes back through ref so that the finally block can close it whether
            // the loop ends normally or throws.
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref conn, SQL);
            try
            {
                // This switch happens only after the reader is open, so the reader keeps reading
                // v3 while the writes and lookups in the loop run under v4.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                // The classification builder is constructed once before reading rows and is given
                // the reader together with both table names.
                new ClassificationBuilder(dr, ClassificationTableName, Table);

                while (dr.Read())
                {
                    // ID is read first because it appears in the progress message and is the key
                    // passed to RunConversion.
                    Id = Conversion.GetValueI(dr, "ID");

                    // The pre-increment makes count 1-based, so a report fires only when count
                    // reaches a multiple of ModCounter.
                    if (++count % Conversion.ModCounter == 0 && _callback != null)
                        _callback(count, totalcount, TaskMessagePrefix + ": " + Id.ToString());

                    // A new builder is made for each row, so values set for one schedule never
                    // carry over to the next.
                    Conversion.Builder b = new Conversion.Builder(dr, ClassificationTableName);

                    // A FrequencyType outside 0 to 4 matches no branch below, and such a row gets
                    // only the link, date and customer values.
                    bool Indefinitely = GetValueB(dr, "Indefinitely");
                    int FrequencyType = GetValueI(dr, "FrequencyType");
                    int FrequencyPeriod = GetValueI(dr, "FrequencyPeriod");
                    DateTime StartDate = GetValueDT(dr, "StartDate");

                    // Only the yearly branch uses weekOfMonth; the other branches use
                    // StartDate.Day or the weekday instead.
                    var weekOfMonth = GetWeekOfMonth(StartDate);
                    var DayInvoiceStarts = StartDate.DayOfWeek;
                    string MonthName = StartDate.ToString("MMMM");
                    // A once-off schedule is stored as a monthly recurrence that ends after one
                    // occurrence.
                    if (FrequencyType == 0) //once off
                    {
                        b.AddValue("RecurringRangeEndType", eRecurringRangeType.EndAfterOccurences);
                        b.AddValue("RecurringRangeEndAfterNOccurrences", 1);

                        b.AddValue("RecurringType", eRecurringType.Monthly);
                        b.AddValue("RecurringMonthlyByDayNo", true);
                        // The day number comes straight from StartDate; a schedule starting on the
                        // 10th repeats on day 10.
                        b.AddValue("RecurringMonthlyByDayNoDayNo", StartDate.Day);
                        b.AddValue("RecurringMonthlyByDayEveryNMonths", 1);
                        // FrequencyPeriod is written to three monthly interval fields, and the
                        // every-N-months field is fixed at 1.
                        b.AddValue("RecurringMonthlyByDayNMonths", FrequencyPeriod);
                        b.AddValue("RecurringMonthlyByDayNoEveryNMonths", FrequencyPeriod);
                        b.AddValue("RecurringMonthlyByDayOccurrence", FrequencyPeriod);
                    }
                    else if (FrequencyType == 1)    //daily...
                    {
                        b.AddValue("RecurringType", eRecurringType.Daily);
                        // RecurringDailyEveryDay receives the Indefinitely flag rather than a
                        // constant.
                        b.AddValue("RecurringDailyEveryDay", Indefinitely);
                        b.AddValue("RecurringDailyEveryNDays", FrequencyPeriod);
                        if (Indefinitely)
                        {
                            // An indefinite schedule writes the raw value 0 as its range end type
                            // rather than a named enum member.
                            b.AddValue("RecurringRangeEndType", 0);
                        }
                        else
                        {
                            // EndBy relies on RecurringRangeEndBy, which is filled from the v3
                            // EndDate column further down.
                            b.AddValue("RecurringRangeEndType", eRecurringRangeType.EndBy);
                        }
                    }
                    else if (FrequencyType == 2)    //weekly
                    {
                        b.AddValue("RecurringType", eRecurringType.Weekly);
                        // Only the weekday of StartDate is flagged, so each weekly schedule
                        // repeats on a single day.
                        if (DayInvoiceStarts == DayOfWeek.Monday)
                        {
                            b.AddValue("RecurringWeeklyMondays", true);
                        }

                        if (DayInvoiceStarts == DayOfWeek.Tuesday)
                        {
                            b.AddValue("RecurringWeeklyTuesdays", true);
                        }

                        if (DayInvoiceStarts == DayOfWeek.Wednesday)
                        {
                            b.AddValue("RecurringWeeklyWednesdays", true);
                        }

                        if (DayInvoiceStarts == DayOfWeek.Thursday)
                        {
                            b.AddValue("RecurringWeeklyThursdays", true);
                        }

                        if (DayInvoiceStarts == DayOfWeek.Friday)
                        {
                            b.AddValue("RecurringWeeklyFridays", true);
                        }

                        if (DayInvoiceStarts == DayOfWeek.Saturday)
                        {
                            b.AddValue("RecurringWeeklySaturdays", true);
                        }

                        if (DayInvoiceStarts == DayOfWeek.Sunday)
                        {
                            b.AddValue("RecurringWeeklySundays", true);
                        }

                        if (Indefinitely)
                        {
                            b.AddValue("RecurringRangeEndType", 0);
                        }
                        else
                        {
                            b.AddValue("RecurringRangeEndType", eRecurringRangeType.EndBy);
                        }

                        // FrequencyPeriod gives the gap in weeks between occurrences of the
                        // flagged weekday.
                        b.AddValue("RecurringWeeklyEveryNWeeks", FrequencyPeriod);
                    }
                    else if (FrequencyType == 3)    //Monthly
                    {
                        // These monthly fields match the once-off branch, but here the range end
                        // is decided by Indefinitely instead of being fixed at one occurrence.
                        b.AddValue("RecurringType", eRecurringType.Monthly);

                        b.AddValue("RecurringMonthlyByDayNo", true);
                        b.AddValue("RecurringMonthlyByDayNoDayNo", StartDate.Day);
                        b.AddValue("RecurringMonthlyByDayEveryNMonths", 1);
                        b.AddValue("RecurringMonthlyByDayNMonths", FrequencyPeriod);
                        b.AddValue("RecurringMonthlyByDayNoEveryNMonths", FrequencyPeriod);
                        b.AddValue("RecurringMonthlyByDayOccurrence", FrequencyPeriod);

                        if (Indefinitely)
                        {
                            b.AddValue("RecurringRangeEndType", 0);
                        }
                        else
                        {
                            b.AddValue("RecurringRangeEndType", eRecurringRangeType.EndBy);
                        }
                    }
                    else if (FrequencyType == 4)    //Yearly
                    {
                        // For example, a StartDate of Tuesday the 15th gives (15 - 1) / 7 + 1 = 3,
                        // so it becomes the third Tuesday of that month, repeating every
                        // FrequencyPeriod years.
                        b.AddValue("RecurringType", eRecurringType.Yearly);

                        // Week 5 (days 29 to 31) is always the month's last such weekday.
                        if (weekOfMonth == 1)
                        {
                            b.AddValue("RecurringYearlyOccurrence", "first");
                        }
                        else if (weekOfMonth == 2)
                        {
                            b.AddValue("RecurringYearlyOccurrence", "second");
                        }
                        else if (weekOfMonth == 3)
                        {
                            b.AddValue("RecurringYearlyOccurrence", "third");
                        }
                        else if (weekOfMonth == 4)
                        {
                            b.AddValue("RecurringYearlyOccurrence", "fourth");
                        }
                        else
                        {
                            b.AddValue("RecurringYearlyOccurrence", "last");
                        }

                        b.AddValue("RecurringYearlyEveryNYears", FrequencyPeriod);
                        // The day and month names are written as text; the month name comes from
                        // the current culture's format.
                        b.AddValue("RecurringYearlyDayName", DayInvoiceStarts.ToString());
                        b.AddValue("RecurringYearlyMonthName", MonthName);

                        if (Indefinitely)
                        {
                            b.AddValue("RecurringRangeEndType", 0);
                        }
                        else
                        {
                            b.AddValue("RecurringRangeEndType", eRecurringRangeType.EndBy);
                        }
                    }

                    //Link to Invoice                    
                    int RecurringtemplateId = GetValueI(dr, "InvTemplateID");
                    // The v3 template ID is resolved to the v4 invoice made from that template, so
                    // templates must be converted before schedules.
                    int v4InvId = GetV4InvoiceIDFromV3InvoiceTemplateID(RecurringtemplateId);
                    // ForeignID and ForeignTable together form the link from the recurring item to
                    // its invoice.
                    b.AddValue("ForeignID", v4InvId);
                    b.AddValue("ForeignTable", TInvoice.DatabaseTableName);
                    // AddColumn names a v3 column to copy, whereas AddValue supplies a computed
                    // value; StartDate fills both the start time and the range start, and EndDate
                    // fills both the end time and the range end.
                    b.AddColumn("RecurringStartTime", "StartDate");
                    b.AddColumn("RecurringEndTime", "EndDate");
                    b.AddColumn("RecurringRangeStart", "StartDate");
                    b.AddColumn("RecurringRangeEndBy", "EndDate");

                    try
                    {
                        // The customer lookup is wrapped so that a failure leaves
                        // InvoiceCustomerID unset instead of stopping the import.
                        int CustId = GetValueI(dr, "CustID");
                        b.AddValue("InvoiceCustomerID", GetV4CompanyIDFromV3CustID(CustId));
                    }
                    catch
                    {

                    }

                    // RunConversion runs last, after every value and column for the row has been
                    // added.
                    b.RunConversion(Table, Id);
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
    }
}
