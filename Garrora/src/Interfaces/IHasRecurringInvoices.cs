/*
 * Exposes an ID, a CompanyID and two TRecurringItem lists, one named to include deleted entries.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasRecurringInvoices
    {
        int ID { get; }

        int CompanyID { get; }

        List<TRecurringItem> RecurringInvoices { get; }

        List<TRecurringItem> RecurringInvoicesIncludingDeleted { get; }
    }
}
