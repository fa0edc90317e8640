/*
 * Checks several queries that read rows through the shared list path: clearing dead locks, listing
 * diary days for a date range, scheduling certificate reminders up to the end of a range, and
 * finding engineer bookings through search criteria. The search tests follow TJobEngineerField
 * paths from a booking to its job's companies, addresses and dates, and list XEngineerPlanning
 * through TJobEngineerSearch. Each test saves its own rows, with random-suffixed names, so each
 * match can only be the row it just made.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using Xunit;

namespace Garrora.Tests
{
    /// <summary>
    /// Queries that read their rows through TSuperBase.GetListStart.
    /// </summary>
    [Collection("Database")]
    public class LockAndDiaryTests
    {
        public LockAndDiaryTests(NewDatabase db)
        {
        }

        [Fact]
        public void LockOfASessionWithNoLicenceIsClearedAsDead()
        {
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = "Locked " + Guid.NewGuid().ToString("N").Substring(0, 6);
            company.Update();

            // Lock(false) must succeed and leave a lock row that GetIDForLock finds by table name
            // and ID.
            Assert.True(company.Lock(false));
            Assert.NotNull(TLock.GetIDForLock(TCompany.DatabaseTableName, company.ID));
            // This session never took a licence seat, so the postman's clean finds its lock dead.
            TLock.ClearDeadLocks();
            // After ClearDeadLocks the lookup finds no lock for the company.
            Assert.Null(TLock.GetIDForLock(TCompany.DatabaseTableName, company.ID));
        }

        [Fact]
        public void DiaryEntryDayIsAmongTheBookedDatesOfItsMonthOnly()
        {
            // The start time has a time of day, and the list is checked for that exact value, so
            // the returned dates must carry the time as saved.
            DateTime start = new DateTime(2031, 3, 4, 9, 0, 0);
            TDiary entry = new TDiary();
            entry.Add();
            entry.Subject = "Inspection";
            entry.Start = start;
            entry.End = start.AddHours(2);
            entry.Update();

            // A range covering the entry's month lists it; the range for the next month must not.
            Assert.Contains(start, TDiary.GetListOffDiaryDates(new DateTime(2031, 3, 1), new DateTime(2031, 3, 31)));
            Assert.DoesNotContain(start, TDiary.GetListOffDiaryDates(new DateTime(2031, 4, 1), new DateTime(2031, 4, 30)));
        }

        [Fact]
        public void CertificateReminderIsScheduledUpToTheLastDayOfTheRangeOnly()
        {
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = "Reminded " + Guid.NewGuid().ToString("N").Substring(0, 6);
            company.Update();
            TCertificateReminder reminder = new TCertificateReminder();
            reminder.Add();
            reminder.CompanyID = company.ID;
            // The due date has a time of day after midnight and falls on the last day of the first
            // range checked below.
            reminder.ReminderDueDate = new DateTime(2031, 5, 20, 10, 0, 0);
            reminder.Update();

            Garrora.Scheduler.XCertificateReminderHelper helper = new Garrora.Scheduler.XCertificateReminderHelper();
            // A range that ends on the due day includes a reminder due later that same day, so the
            // end date counts as the whole day.
            Assert.Contains(helper.BuildCertReminderItems(new DateTime(2031, 5, 1), new DateTime(2031, 5, 20), company.ID).CertificateReminders, o => o.ID == reminder.ID);
            // A range ending one day earlier leaves the reminder out.
            Assert.DoesNotContain(helper.BuildCertReminderItems(new DateTime(2031, 5, 1), new DateTime(2031, 5, 19), company.ID).CertificateReminders, o => o.ID == reminder.ID);
        }

        [Fact]
        public void EngineerBookingIsFoundByItsJobsInvoiceCompany()
        {
            TCompany customer = new TCompany();
            customer.Add();
            customer.CompanyName = "Customer " + Guid.NewGuid().ToString("N").Substring(0, 6);
            customer.Update();
            TCompany payer = new TCompany();
            payer.Add();
            payer.CompanyName = "Payer " + Guid.NewGuid().ToString("N").Substring(0, 6);
            payer.Update();
            TJob job = new TJob();
            job.Add();
            job.CompanyID = customer.ID;
            // The invoice company differs from the job's own company, so a match can only come
            // through InvoiceCompany.
            job.InvoiceCompanyID = payer.ID;
            job.Update();
            TEngineerPlanning booking = new TEngineerPlanning();
            booking.Add();
            // The booking points at its job through ForeignTable and ForeignID.
            booking.ForeignTable = TJob.DatabaseTableName;
            booking.ForeignID = job.ID;
            booking.Update();

            TSearchCriteriaGroup byPayer = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // The criterion follows Job.InvoiceCompany.CompanyName from the booking and must equal
            // the payer's name.
            byPayer.Items.Add(new TSearchCriteriaItem(TJobEngineerField.Job.InvoiceCompany.CompanyName, eSearchOperator.EQUALS, payer.CompanyName));
            // Only ForeignID is asked for as a column, yet each result still carries its ID for
            // the match.
            Assert.Contains(new XEngineerPlanning().GetList<XEngineerPlanning>(new List<string> { "ForeignID" }, byPayer, "", new TJobEngineerSearch()), o => o.ID == booking.ID);
        }

        [Fact]
        public void EngineerBookingIsFoundByEachCompanyOfItsJobAndItsAddress()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            // companyIn saves a company whose name and first address town are both the given town
            // plus the tag, and returns its ID.
            Func<string, int> companyIn = town =>
            {
                TCompany company = new TCompany();
                company.Add();
                // The chained assignment sets the address town first, then gives the company name
                // the same string.
                company.CompanyName = company.Addresses[0].Town = town + " " + tag;
                company.Update();
                return company.ID;
            };
            TJob job = new TJob();
            job.Add();
            job.CompanyID = companyIn("Customerton");
            job.InvoiceCompanyID = companyIn("Payerton");
            // Each role on the job gets its own company, so each filter below can only match
            // through its own path.
            job.LocationCompanyID = companyIn("Siteton");
            job.Update();
            TEngineerPlanning booking = new TEngineerPlanning();
            booking.Add();
            booking.ForeignTable = TJob.DatabaseTableName;
            booking.ForeignID = job.ID;
            booking.Update();

            // Each pair is a field path and the town it must match; the location company is
            // checked by its address town and by its name.
            foreach (var filter in new[] { Tuple.Create(TJobEngineerField.Job.Company.Address.Town, "Customerton"),
                Tuple.Create(TJobEngineerField.Job.InvoiceCompany.Address.Town, "Payerton"), Tuple.Create(TJobEngineerField.Job.LocationCompany.Address.Town, "Siteton"),
                Tuple.Create(TJobEngineerField.Job.LocationCompany.CompanyName, "Siteton") })
            {
                TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                // The tag is added so the value equals the name built by companyIn.
                group.Items.Add(new TSearchCriteriaItem(filter.Item1, eSearchOperator.EQUALS, filter.Item2 + " " + tag));
                Assert.Contains(new XEngineerPlanning().GetList<XEngineerPlanning>(new List<string> { "ForeignID" }, group, "", new TJobEngineerSearch()), o => o.ID == booking.ID);
            }
        }

        [Fact]
        public void FreeClassificationsWhoseNamesDifferOnlyByADigitGetTheirOwnFieldNames()
        {
            // The spaces are dropped and the letters upper-cased while the trailing digit is kept,
            // so names that differ only by that digit stay apart.
            Assert.Equal("SALESAREA2", TSearchCriteriaItem.GetSimpleClassificationFieldName(new TClassification { Description = "Sales Area 2" }));
        }

        [Fact]
        public void EngineerBookingIsFoundByADateRangeItemThatNamesAPeriod()
        {
            TJob job = new TJob();
            job.Add();
            job.Update();
            TEngineerPlanning booking = new TEngineerPlanning();
            booking.Add();
            booking.ForeignTable = TJob.DatabaseTableName;
            booking.ForeignID = job.ID;
            booking.StartDate = new DateTime(2031, 3, 4, 9, 0, 0);
            booking.EndDate = booking.StartDate.AddHours(2);
            booking.Update();

            // Built from its field, the item has no field descriptor, so its own dates are used.
            TSearchCriteriaGroup inMarch = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // The bounds cover the whole month that holds the booking's start, so the booking
            // falls inside them.
            inMarch.Items.Add(new TSearchCriteriaItem(TJobEngineerField.StartDate, eSearchOperator.BETWEEN, new DateTime(2031, 3, 1), new DateTime(2031, 3, 31)) { DateRangeType = eAlterDateType.Month });
            Assert.Contains(new XEngineerPlanning().GetList<XEngineerPlanning>(new List<string> { "ForeignID" }, inMarch, "", new TJobEngineerSearch()), o => o.ID == booking.ID);
        }
    }
}
