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

            Assert.Contains(TimeSheetItemContainer.GetList(DateTime.Today, DateTime.Today), o => o.BaseObject.ID == nonWork.ID);
        }
    }
}
