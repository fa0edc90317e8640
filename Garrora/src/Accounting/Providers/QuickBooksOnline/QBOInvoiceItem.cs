using System;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    /// <summary>
    /// This class extens the InvoiceItem class to include
    /// QBO specific elements of the transaction line item class.
    /// </summary>
    public class QBOInvoiceItem : InvoiceItem
    {
        /// <summary>
        /// Line items are grouped by this key when tax is totalled per rate.
        /// </summary>
        public string TaxRateID { get; set; }

        /// <summary>
        /// When empty, the line is posted with the current local date as its service date.
        /// </summary>
        public DateTime? ServiceDate { get; set; }
    }
}
