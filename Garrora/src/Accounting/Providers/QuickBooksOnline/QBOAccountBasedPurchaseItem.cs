/*
 * Purchase line that adds an Account string to the shared purchase-item fields.
 */
namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOAccountBasedPurchaseItem:QBOPurchaseItem
    {
        public string Account { get; set; }
    }
}
