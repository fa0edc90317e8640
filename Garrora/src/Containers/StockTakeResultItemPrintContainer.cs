/*
 * Represents one line of a stock take result report. Every field, including the quantity, is held
 * as text, so values arrive already formatted for printing.
 */
namespace Garrora.Containers
{
    public class StockTakeResultItemPrintContainer
    {
        public string ProductCode { get; set; }
        public string Description { get; set; }
        public string Qty { get; set; }
        public string Location { get; set; }
        public string BatchRef { get; set; }
        public string BINRef { get; set; }
        public string SerialNo { get; set; }
        public string StatusText { get; set; }

        /// <summary>
        /// Leaves every field null.
        /// </summary>
        public StockTakeResultItemPrintContainer()
        { }
        /// <summary>
        /// Copies each argument to its matching property in the order given.
        /// </summary>
        public StockTakeResultItemPrintContainer(string productCode, string desc, string qty, string location, string batchRef, string binRef, string serial, string statusText)
        {
            this.ProductCode = productCode;
            this.Description = desc;
            this.Qty = qty;
            this.Location = location;
            this.BatchRef = batchRef;
            this.BINRef = binRef;
            this.SerialNo = serial;
            this.StatusText = statusText;

        }
    }
}
