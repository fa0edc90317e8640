/*
 * Holds an invoice identifier, an applied amount and an optional date, with an empty constructor.
 */
using System;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class CreditNoteAllocation
    {
        Guid InvoiceId { get; set; }
        decimal AppliedAmount { get; set; }
        DateTime? Date { get; set; }

        public CreditNoteAllocation()
        {
        }
    }
}
