/*
 * Abstract base for account- and item-based purchase lines that adds a tax rate ID and DRC tax
 * fields to InvoiceItem.
 */
namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public abstract class QBOPurchaseItem : InvoiceItem
    {
        public bool IsDRC { get; set; }
        public string DRCNegativeTaxRateID { get; set; }
        public decimal DRCTaxRate { get; set; }
        public decimal DRCTaxAmount { get; set; }
        public string TaxRateID { get; set; }
    }
}
