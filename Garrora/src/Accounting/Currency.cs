/*
 * Plain data holder for a currency's codes, name and base-currency flag.
 */
namespace Garrora.Accounting
{
	public class Currency 
	{
		public string CurrencyCode { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public bool BaseCurrency { get; set; }
	}
}
