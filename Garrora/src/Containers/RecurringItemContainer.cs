/*
 * Pairs a recurring item with its next due date for a selectable list in which each entry starts
 * selected.
 */
using System;
using Garrora.Data;

namespace Garrora.Containers
{
    public class RecurringItemContainer
    {
        private DateTime? _NextDueDate;

        public TRecurringItem RecurringItem { get; set; }

        public Boolean Selected { get; set; }

        public DateTime? NextDueDate
        {
            get 
            {
                return _NextDueDate;
            }
        }

        /// <summary>
        /// The due date is fixed at construction because NextDueDate has no setter.
        /// </summary>
        public RecurringItemContainer(TRecurringItem recurringItem, DateTime? nextDueDate)
        {
            _NextDueDate = nextDueDate;
            this.RecurringItem = recurringItem;
            this.Selected = true;
        }
    }
}
