/*
 * Holds one consolidated tax entry for a posted transaction: id, rate and reference are fixed at
 * construction, while taxable net and tax amounts are settable so Post can accumulate lines
 * sharing a rate id.
 */
namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    class TaxBreakdown
    {
        public string TaxRateID { get; private set; }
        public decimal TaxRate { get; private set; }
        public decimal TaxableNettAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public string TaxRef { get; private set; }

        public TaxBreakdown(string taxRateID, decimal taxRate, string taxRef)
        {
            this.TaxRateID = taxRateID;
            this.TaxRate = taxRate;
            this.TaxRef = taxRef;
        }

        public override string ToString()
        {
            // Amounts are shown with a pound sign whatever the transaction currency.
            return string.Format("Id:{0} rate:{1}% ref:{2} nett:£{3} tax:£{4}", this.TaxRateID, this.TaxRate, this.TaxRef, this.TaxableNettAmount, this.TaxAmount);
        }
    }
}
