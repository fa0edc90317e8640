/*
 * Describes a sales or purchase invoice or credit in the form a provider posts it. It holds header
 * references, invoice and delivery addresses, tax and currency settings, and notes. Carriage sits
 * outside the line items, with its own net and tax amounts, tax code, and nominal, _CC and _Dept
 * codes. InvoiceType, PaymentType and LedgerType take values from the accounting enums, and Number
 * comes from IStringNumbered.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Interfaces
{
    public interface IInvoice : IStringNumbered
    {
        string InvoiceNumber { get; set; }
        string Prefix { get; set; }
        string AccountRef { get; set; } 
        string Name { get; set; }

        Address InvoiceAddress { get; set; }
        Address DeliveryAddress { get; set; }
        
        string CustomerTelephone { get; set; }
        string ContactName { get; set; }
        
        string GlobalTaxCode { get; set; }

        /// <summary>
        /// Nullable, so the rate can be left unset; ForeignCurrencyCode names the currency it goes
        /// with.
        /// </summary>
        double? ForeignRate { get; set; }
        string ForeignCurrencyCode { get; set; }

        double CarriageNet { get; set; }
        string CarriageNominalCode { get; set; }
        string CarriageNominalCode_CC { get; set; }
        string CarriageNominalCode_Dept { get; set; }
        double CarriageTax { get; set; }
        string CarriageTaxCode { get; set; }
        /// <summary>
        /// Carriage in the foreign currency, kept beside the plain CarriageNet and CarriageTax
        /// values.
        /// </summary>
        double CarriageForeignNetAmount { get; set; }
        double CarriageForeignTaxAmount { get; set; }
        DateTime InvoiceDate { get; set; }
        string Notes1 { get; set; }
        string Notes2 { get; set; }
        string Notes3 { get; set; }
        string TakenBy { get; set; }
        string OrderNumber { get; set; }
        string CustomerOrderNumber { get; set; }
        string PaymentRef { get; set; }
        string GlobalNominalCode { get; set; }
        string GlobalDetails { get; set; }
        InvoiceType InvoiceType { get; set; }
        TransactionType PaymentType { get; set; }
        LedgerType LedgerType { get; set; }

        List<InvoiceItem> Items { get; set; }
    }
}
