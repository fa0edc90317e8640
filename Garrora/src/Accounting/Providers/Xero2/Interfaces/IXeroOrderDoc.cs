/*
 * Same members as the Xero IXeroOrderDoc, declared again in the Xero2 namespace; ContactId and
 * ForeignRate are nullable and may be unset.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Xero2.Interfaces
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
