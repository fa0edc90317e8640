using System;
using Garrora.Data;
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

            Assert.True(company.Lock(false));
            Assert.NotNull(TLock.GetIDForLock(TCompany.DatabaseTableName, company.ID));
            // This session never took a licence seat, so the postman's clean finds its lock dead.
            TLock.ClearDeadLocks();
            Assert.Null(TLock.GetIDForLock(TCompany.DatabaseTableName, company.ID));
        }

        [Fact]
        public void DiaryEntryDayIsAmongTheBookedDatesOfItsMonthOnly()
        {
            DateTime start = new DateTime(2031, 3, 4, 9, 0, 0);
            TDiary entry = new TDiary();
            entry.Add();
            entry.Subject = "Inspection";
            entry.Start = start;
            entry.End = start.AddHours(2);
            entry.Update();

            Assert.Contains(start, TDiary.GetListOffDiaryDates(new DateTime(2031, 3, 1), new DateTime(2031, 3, 31)));
            Assert.DoesNotContain(start, TDiary.GetListOffDiaryDates(new DateTime(2031, 4, 1), new DateTime(2031, 4, 30)));
        }
    }
}
