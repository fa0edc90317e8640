/*
 * Xero invoice data: an optional contact Guid and an optional due date.
 */
using System;

namespace Garrora.Accounting.Providers.XeroShared
{
    public interface IXeroInvoice
    {
        Nullable<Guid> ContactId { get; set; }
        Nullable<DateTime> DueDate { get; set; }
    }
}
