using WelviMex.Controls_and_Objects.Models;

namespace WelviMex.Views.Reminders
{
    public partial class RemindersMain
    {
        /// <summary>
        /// The filters of the reminders list, one model for every reminders list: the due date.
        /// </summary>
        private static readonly FilterModel ReminderFilters = CreateReminderFilters();

        private static FilterModel CreateReminderFilters()
        {
            FilterModel filters = new FilterModel("Reminders");
            filters.AddFilter(new DateRangeFilter() { FilterField = "ReminderDueDate" });
            return filters;
        }
    }
}
