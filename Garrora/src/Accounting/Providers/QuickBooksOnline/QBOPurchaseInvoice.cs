/*
 * Describes a purchase invoice with dates, references, carriage amounts and global codes,
 * implementing IInvoice and IStringNumbered over the shared purchase-transaction base.
 */
using System;
namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOPurchaseInvoice:QBOPurchaseTransaction, Interfaces.IInvoice, Interfaces.IStringNumbered
    {
        public string InvoiceNumber { get; set; }
        public string Prefix { get; set; }        
        public Address InvoiceAddress { get; set; }
        public string CustomerTelephone { get; set; }
        public string ContactName { get; set; }        
        public string GlobalTaxCode { get; set; }
        /// <summary>
        /// DueDate may be null, while InvoiceDate is a non-nullable DateTime and reads
        /// DateTime.MinValue if never set.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public string CarriageNominalCode_CC { get; set; }
        public string CarriageNominalCode_Dept { get; set; }        
        public double CarriageForeignNetAmount { get; set; }        
        public double CarriageForeignTaxAmount { get; set; }                
        public DateTime InvoiceDate { get; set; }
        public string OrderNumber { get; set; }
        public string CustomerOrderNumber { get; set; }
        public string PaymentRef { get; set; }
        public string GlobalNominalCode { get; set; }
        public string GlobalDetails { get; set; }
        public InvoiceType InvoiceType { get; set; }
        public TransactionType PaymentType { get; set; }
        public LedgerType LedgerType { get; set; }

        /// <summary>
        /// Gives InvoiceAddress a fresh Address so it starts non-null, and sets the inherited
        /// transaction type to PurhaseInvoice. QBOPurchaseCredit runs this first and then replaces
        /// that type.
        /// </summary>
        public QBOPurchaseInvoice()
        {
            InvoiceAddress = new Address();
            this.purchaseTransactionType = QBOPurchaseTransaction.eQBOPurchaseTransactionType.PurhaseInvoice;
        }
    }
}
