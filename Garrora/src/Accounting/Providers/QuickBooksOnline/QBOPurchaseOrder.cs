/*
 * Describes a purchase order with supplier contact details, references and three custom field
 * values over the shared purchase-transaction base.
 */
using System;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOPurchaseOrder:QBOPurchaseTransaction, Interfaces.IPurchaseOrder, Interfaces.IStringNumbered
    {
        /// <summary>
        /// Starts with a fresh, non-null Address and sets the inherited transaction type to
        /// PurchaseOrder, so callers need not set either.
        /// </summary>
        public QBOPurchaseOrder()
        {
            Address = new Address();
            this.purchaseTransactionType = QBOPurchaseTransaction.eQBOPurchaseTransactionType.PurchaseOrder;
        }

        public string OrderNumber { get; set; }
        public Address Address { get; set; }
        public string SupplierTelephone { get; set; }
        public string ContactName { get; set; }
        public DateTime OrderDate { get; set; }
        public string SupplierOrderNumber { get; set; }
        public string InvoiceRef { get; set; }
        public string CustomField1Value { get; set; }
        public string CustomField2Value { get; set; }
        public string CustomField3Value { get; set; }
    }
}
