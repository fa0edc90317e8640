/*
 * Posts one sales order through a Sage 50 workspace object supplied by the caller. The caller
 * fills the header properties and the Items list, sets WorkSpace, then calls Post. Post creates a
 * "SopPost" object, writes each header value and one line per item through SDOHelper, and returns
 * the result of its Update call. Any failure along the way comes back as a SageException that
 * carries the original message.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Sage50
{
    /// <summary>
    /// Holds one order in plain properties until Post copies them into the engine, so setting a
    /// property has no effect on Sage by itself.
    /// </summary>
    public class SageSalesOrder : Interfaces.ISalesOrder
    {
        /// <summary>
        /// Late-bound workspace object; Post calls CreateObject on it, so it must be set before
        /// Post, and a null value fails there and surfaces as a SageException.
        /// </summary>
        private dynamic _Workspace;
        public dynamic WorkSpace
        {
            get { return _Workspace; }
            set
            {
                _Workspace = value;
            }
        }

        //Header properties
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
        public DateTime OrderDate { get; set; }
        public string Notes1 { get; set; }
        public string Notes2 { get; set; }
        public string Notes3 { get; set; }
        public string TakenBy { get; set; }
        public string GlobalNominalCode { get; set; }
        public string GlobalDetails { get; set; }
        public string CustomerOrderNumber { get; set; }
        public List<InvoiceItem> Items { get; set; }

        /// <summary>
        /// Creating both addresses and the item list here lets Post read Line1 to Line5 and loop
        /// over Items without null checks, as long as a caller does not later set them to null.
        /// </summary>
        public SageSalesOrder()
        {
            this.Address = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
        }

        public bool Post()
        {
            try
            {
                // Create the Sales Order
                dynamic objSDOEngine = WorkSpace.CreateObject("SopPost");

                // The number comes from the engine and is stored in OrderNumber, whose setter is
                // private, so callers can read it after Post; it is assigned before Update runs,
                // so it stays set even when posting fails.
                OrderNumber = objSDOEngine.GetNextNumber();
                SDOHelper.Write(objSDOEngine.Header, "ORDER_NUMBER", OrderNumber);

                SDOHelper.Write(objSDOEngine.Header, "ACCOUNT_REF", AccountRef);
                SDOHelper.Write(objSDOEngine.Header, "NAME", Name);
                //Code below adds our Address
                SDOHelper.Write(objSDOEngine.Header, "ADDRESS_1", this.Address.Line1);
                // The five lines of Address map in order to ADDRESS_1 through ADDRESS_5.
                SDOHelper.Write(objSDOEngine.Header, "ADDRESS_2", this.Address.Line2);
                SDOHelper.Write(objSDOEngine.Header, "ADDRESS_3", this.Address.Line3);
                SDOHelper.Write(objSDOEngine.Header, "ADDRESS_4", this.Address.Line4);
                SDOHelper.Write(objSDOEngine.Header, "ADDRESS_5", this.Address.Line5);

                //Code below adds a different Delivery address
                SDOHelper.Write(objSDOEngine.Header, "DEL_ADDRESS_1", DeliveryAddress.Line1);
                // DeliveryAddress is written to separate DEL_ADDRESS fields in the same order, so
                // it can differ from the invoice address.
                SDOHelper.Write(objSDOEngine.Header, "DEL_ADDRESS_2", DeliveryAddress.Line2);
                SDOHelper.Write(objSDOEngine.Header, "DEL_ADDRESS_3", DeliveryAddress.Line3);
                SDOHelper.Write(objSDOEngine.Header, "DEL_ADDRESS_4", DeliveryAddress.Line4);
                SDOHelper.Write(objSDOEngine.Header, "DEL_ADDRESS_5", DeliveryAddress.Line5);

                SDOHelper.Write(objSDOEngine.Header, "CUST_TEL_NUMBER", CustomerTelephone);
                SDOHelper.Write(objSDOEngine.Header, "CONTACT_NAME", ContactName);
                // Header tax and carriage values are passed as they are, with no calculation here.
                SDOHelper.Write(objSDOEngine.Header, "GLOBAL_TAX_CODE", GlobalTaxCode);
                SDOHelper.Write(objSDOEngine.Header, "CARR_NET", CarriageNet);
                SDOHelper.Write(objSDOEngine.Header, "CARR_NOM_CODE", CarriageNominalCode);
                SDOHelper.Write(objSDOEngine.Header, "CARR_TAX", CarriageTax);
                SDOHelper.Write(objSDOEngine.Header, "CARR_TAX_CODE", CarriageTaxCode);
                // The order date is OrderDate, or today when OrderDate was never set.
                SDOHelper.Write(objSDOEngine.Header, "ORDER_DATE", OrderDate == default(DateTime) ? DateTime.Today : OrderDate);
                SDOHelper.Write(objSDOEngine.Header, "NOTES_1", Notes1);
                SDOHelper.Write(objSDOEngine.Header, "NOTES_2", Notes2);
                SDOHelper.Write(objSDOEngine.Header, "NOTES_3", Notes3);
                SDOHelper.Write(objSDOEngine.Header, "TAKEN_BY", TakenBy);
                SDOHelper.Write(objSDOEngine.Header, "GLOBAL_NOM_CODE", GlobalNominalCode);
                SDOHelper.Write(objSDOEngine.Header, "CUST_ORDER_NUMBER", CustomerOrderNumber);
                // Loop through the Items, creating a new order line for each item
                dynamic objItem;

                // Each item adds exactly one order line, so three items give three lines; an empty
                // list posts a header with no lines.
                foreach (InvoiceItem i in Items)
                {
                    // Add returns a new line on the engine's Items collection, and the writes
                    // below fill that line.
                    objItem = SDOHelper.Add(objSDOEngine.Items);
                    SDOHelper.Write(objItem, "STOCK_CODE", i.StockCode);
                    SDOHelper.Write(objItem, "DESCRIPTION", i.Description);
                    SDOHelper.Write(objItem, "NOMINAL_CODE", i.NominalCode);
                    SDOHelper.Write(objItem, "TAX_CODE", i.TaxCode);
                    SDOHelper.Write(objItem, "QTY_ORDER", i.OrderQuantity);
                    SDOHelper.Write(objItem, "UNIT_PRICE", i.UnitPrice);
                    SDOHelper.Write(objItem, "NET_AMOUNT", i.NetAmount);
                    SDOHelper.Write(objItem, "FULL_NET_AMOUNT", i.FullNetAmount);
                    SDOHelper.Write(objItem, "TAX_AMOUNT", i.TaxAmount);
                    SDOHelper.Write(objItem, "COMMENT_1", i.Comment1);
                    SDOHelper.Write(objItem, "COMMENT_2", i.Comment2);
                    SDOHelper.Write(objItem, "UNIT_OF_SALE", i.UnitOfSale);
                    SDOHelper.Write(objItem, "DISCOUNT_AMOUNT", i.DiscountAmount);
                    SDOHelper.Write(objItem, "TAX_RATE", i.TaxRate);
                }
                // Nothing is saved in Sage until Update runs; Post returns its result, so false
                // means the engine refused the order without throwing.
                return (objSDOEngine.Update());
            }
            catch (Exception n)
            {
                // Only the message is kept, behind a fixed prefix, so callers catch SageException
                // instead of the underlying exception type.
                throw new SageException("SDO Generated the Following Error: \n\n" + n.Message);
            }
        }
    }

    
}
