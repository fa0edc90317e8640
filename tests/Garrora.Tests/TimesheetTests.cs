/*
 * A one-hour non-work period today appears among the timesheet items for today. With England's
 * bank holidays switched on, the fixed special days for the first week of 2023 include a
 * substitute day on 2 January.
 */
using System;
using Garrora.Containers;
using Garrora.Data;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class TimesheetTests
    {
        public TimesheetTests(NewDatabase db)
        {
        }

        [Fact]
        public void TimesheetListsTheDaysNonWorkTime()
        {
            TNonWorkTime nonWork = new TNonWorkTime();
            nonWork.Add();
            nonWork.Start = DateTime.Today.AddHours(12);
            nonWork.End = DateTime.Today.AddHours(13);
            nonWork.Update();

            // The same date as start and end asks for a single day, and that day still holds the
            // 12:00 to 13:00 entry.
            Assert.Contains(TimeSheetItemContainer.GetList(DateTime.Today, DateTime.Today), o => o.BaseObject.ID == nonWork.ID);

            // The week's bank holidays: 1 January 2023 is a Sunday, so Monday 2 January is its substitute.
            Settings.Scheduler.BankHolidays_England = true;
            Assert.Contains(SpecialDays.GetFixedList(new DateTime(2023, 1, 2), new DateTime(2023, 1, 8)), o => o.Date == new DateTime(2023, 1, 2) && o.Description.Contains("Substitute"));
        }
    }
}
