namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    /// <summary>
    /// This class extends QBOSalesTransaction including any QBO specific
    /// data not covered by the default accounting provider interfaces. 
    /// </summary>
    public class QBOSalesCredit : QBOSalesTransaction
    {
        // The data implementation is essentially the same for both invoices
        // and credit memos. We use a eQBOSalesTransactionType to change behaviour
        // when posting.

        public QBOSalesCredit()
        {
            // Makes Post create a CreditMemo instead of an Invoice.
            salesTransactionType = eQBOSalesTransactionType.Credit;
        }
    }
}
