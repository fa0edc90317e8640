namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    /// <summary>
    /// This class extends the StockRecord class to include
    /// any QBO specific properties and methods, not already
    /// covered in the default class.
    /// </summary>
    public class QBOStockRecord : StockRecord
    {
        public QBOStockRecord()
            : base()
        {
        }

        /// <summary>
        /// The service's record id, held as a string.
        /// </summary>
        public string Id { get; set; }

        public string SalesTaxRateId { get; set; }

        public string PurchaseTaxRateId { get; set; }
    }
}
