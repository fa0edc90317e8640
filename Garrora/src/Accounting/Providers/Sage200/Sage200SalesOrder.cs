/*
 * Holds the fields of a sales order for the Sage 200 provider, which creates one through
 * CreateSalesOrder. The constructor creates both addresses and the item list, so callers can fill
 * them straight away. Unlike the purchase order, the order number is an int that only this class
 * can set, and the tax codes are shorts rather than strings. Post returns false and sends nothing
 * to Sage.
 */
using Garrora.Accounting.Interfaces;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Sage200
{
    public class Sage200SalesOrder : ISalesOrder
    {
        public int OrderNumber { get; private set; }
        public string AccountRef { get; set; }
        public string Name { get; set; }
        public Address Address { get; set; }
        public Address DeliveryAddress { get; set; }
        public string CustomerTelephone { get; set; }
        public string ContactName { get; set; }
        public short GlobalTaxCode { get; set; }
        public double CarriageNet { get; set; }
        public string CarriageNominalCode { get; set; }
        public double CarriageTax { get; set; }
        public short CarriageTaxCode { get; set; }
        public System.DateTime OrderDate { get; set; }
        public string Notes1 { get; set; }
        public string Notes2 { get; set; }
        public string Notes3 { get; set; }
        public string TakenBy { get; set; }
        public string GlobalNominalCode { get; set; }
        public string GlobalDetails { get; set; }
        public string CustomerOrderNumber { get; set; }
        public List<InvoiceItem> Items { get; set; }

        public Sage200SalesOrder()
        {
            Address = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
        }

        public bool Post()
        {
            return false;

        }
    }
}
