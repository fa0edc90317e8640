/*
 * Describes a sales order for a provider: customer reference and addresses, tax and carriage
 * codes, order date, notes, global nominal code and details, customer order number, and
 * InvoiceItem lines.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Represents a sales order
    /// </summary>
    public interface ISalesOrder
    {
        /// <summary>
        /// Read-only and an int, unlike the string numbers on invoices and purchase orders.
        /// </summary>
        int OrderNumber { get; }
        string AccountRef { get; set; }
        string Name { get; set; }

        Address Address { get; set; }
        Address DeliveryAddress { get; set; }

        string CustomerTelephone { get; set; }
        string ContactName { get; set; }

        /// <summary>
        /// Tax codes here are short values, while IInvoice carries them as strings.
        /// </summary>
        short GlobalTaxCode { get; set; }
        
        double CarriageNet { get; set; }
        string CarriageNominalCode { get; set; }
        double CarriageTax { get; set; }
        short CarriageTaxCode { get; set; }
        DateTime OrderDate { get; set; }
        string Notes1 { get; set; }
        string Notes2 { get; set; }
        string Notes3 { get; set; }
        string TakenBy { get; set; }
        string GlobalNominalCode { get; set; }
        
        string GlobalDetails { get; set; }
        string CustomerOrderNumber { get; set; }
        List<InvoiceItem> Items { get; set; }

        /// <summary>
        /// Returns a bool result of posting the order.
        /// </summary>
        bool Post();
    }
}
