// Stand-in for Xero.NetStandard.OAuth2: the Garrora namespace of the library, holding the
// documents Garrora posts (see Models.cs). Each is the library's own document with one common
// face, IOrderDocument, so invoices, credit notes and purchase orders are filled in one place.
using System;
using System.Collections.Generic;
using Xero.NetStandard.OAuth2.Model.Accounting;

namespace Xero.NetStandard.OAuth2.Garrora
{
    public interface IOrderDocument
    {
        string Number { get; set; }
        DateTime? Date { get; set; }
        Contact Contact { get; set; }
        CurrencyCode? CurrencyCode { get; set; }
        decimal? CurrencyRate { get; set; }
        List<LineItem> LineItems { get; set; }
    }

    public class GarroraCreditNote : CreditNote, IOrderDocument
    {
        public string Number
        {
            get { return CreditNoteNumber; }
            set { CreditNoteNumber = value; }
        }
    }

    public class GarroraPurchaseOrder : PurchaseOrder, IOrderDocument
    {
        public string Number
        {
            get { return PurchaseOrderNumber; }
            set { PurchaseOrderNumber = value; }
        }
    }
}

namespace Xero.NetStandard.OAuth2.Garrora.GarroraCustomisations
{
    public class GarroraInvoice : Invoice, IOrderDocument
    {
        public string Number
        {
            get { return InvoiceNumber; }
            set { InvoiceNumber = value; }
        }
    }
}
