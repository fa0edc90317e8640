/*
 * Holds a name and customer reference with one total balance figure.
 */
namespace Garrora.Accounting
{
	public class AgedBalance
	{
		public string Name { get; set; }
		public string CustomerRef { get; set; }
		public double TotalBalance { get; set; }
	}
}
