/*
 * Common header and lines of a Xero order document: number, date, contact by Guid, account ref or
 * name, currency and order number.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Xero.Interfaces
{
    public interface IXeroOrderDoc
    {
        string Number { get; set; }
        DateTime Date { get; set; }
        Nullable<Guid> ContactId { get; set; }
        string AccountRef { get; set; }
        string ContactName { get; set; }
        string ForeignCurrencyCode { get; set; }
        Nullable<double> ForeignRate { get; set; }
        string OrderNumber { get; set; }

        List<InvoiceItem> Items { get; set; }
    }
}
