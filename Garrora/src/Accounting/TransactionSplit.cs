/*
 * Holds a nominal code, numeric tax code, and net and tax amounts.
 */
namespace Garrora.Accounting
{
	public class TransactionSplit
	{
		public string NominalCode { get; set; }
		public short TaxCode { get; set; }
		public double NetAmount { get; set; }
		public double TaxAmount { get; set; }
	}
}
