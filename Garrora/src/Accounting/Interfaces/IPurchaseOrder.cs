/*
 * Describes a purchase order as handed to an accounts provider. It holds the supplier reference
 * and addresses, carriage with nominal and tax codes, order date, notes, supplier order and
 * invoice references, an optional foreign rate, and line items as InvoiceItem records, the same
 * type invoices use.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Represents a purchase order
    /// </summary>
    public interface IPurchaseOrder : IStringNumbered
    {
        string OrderNumber { get; set; }
        string AccountRef { get; set; }
        string Name { get; set; }

        Address Address { get; set; }
        Address DeliveryAddress { get; set; }

        string SupplierTelephone { get; set; }
        string ContactName { get; set; }

        double CarriageNet { get; set; }
        string CarriageNominalCode { get; set; }
        /// <summary>
        /// A string code here, while ISalesOrder holds its carriage tax code as a short.
        /// </summary>
        double CarriageTax { get; set; }
        string CarriageTaxCode { get; set; }
        DateTime OrderDate { get; set; }
        string Notes1 { get; set; }
        string Notes2 { get; set; }
        string Notes3 { get; set; }
        string TakenBy { get; set; }
        string SupplierOrderNumber { get; set; }
        string InvoiceRef { get; set; }

        double? ForeignRate { get; set; }
        string ForeignCurrencyCode { get; set; }
        List<InvoiceItem> Items { get; set; }
    }
}
