/*
 * Purchase invoice whose constructor runs after the base one and overwrites the transaction type
 * with PurchaseCredit.
 */
namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOPurchaseCredit:QBOPurchaseInvoice
    {
        public QBOPurchaseCredit()
        {
            this.purchaseTransactionType = QBOPurchaseTransaction.eQBOPurchaseTransactionType.PurchaseCredit;
        }
    }
}
