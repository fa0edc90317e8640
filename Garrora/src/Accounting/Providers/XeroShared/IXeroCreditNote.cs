/*
 * Xero credit note data: an optional contact Guid and its number.
 */
using System;

namespace Garrora.Accounting.Providers.XeroShared
{
    public interface IXeroCreditNote
    {
        Nullable<Guid> ContactId { get; set; }
        string Number { get; set; }
    }
}
