/*
 * Holds the fields of a purchase order for the Sage 200 provider, which creates one through
 * CreatePurchaseOrder. Number and OrderNumber are one value under two names, so IStringNumbered
 * and IPurchaseOrder see the same order number. The constructor creates both addresses and the
 * item list, so callers can fill them without null checks. Post returns false and sends nothing to
 * Sage.
 */
using Garrora.Accounting.Interfaces;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Sage200
{
    public class Sage200PurchaseOrder : IPurchaseOrder, IStringNumbered
    {
        /// <summary>
        /// Reads and writes OrderNumber, so setting either property changes both.
        /// </summary>
        public string Number
        {
            get
            {
                return OrderNumber;
            }
            set
            {
                OrderNumber = value;
            }
        }
        public string OrderNumber { get; set; }
        public string AccountRef { get; set; }
        public string Name { get; set; }
        public Address Address { get; set; }
        public Address DeliveryAddress { get; set; }
        public string SupplierTelephone { get; set; }
        public string ContactName { get; set; }
        public double CarriageNet { get; set; }
        public string CarriageNominalCode { get; set; }
        public double CarriageTax { get; set; }
        public string CarriageTaxCode { get; set; }
        public System.DateTime OrderDate { get; set; }
        public string Notes1 { get; set; }
        public string Notes2 { get; set; }
        public string Notes3 { get; set; }
        public string TakenBy { get; set; }
        public string SupplierOrderNumber { get; set; }
        public string InvoiceRef { get; set; }
        public double? ForeignRate { get; set; }
        public string ForeignCurrencyCode { get; set; }
        public List<InvoiceItem> Items { get; set; }

        public Sage200PurchaseOrder()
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
