/*
 * Purchase line type that adds nothing to the shared purchase-item fields.
 */
namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOItemBasedPurchaseItem:QBOPurchaseItem
    {
    }
}
