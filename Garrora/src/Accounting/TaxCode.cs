/*
 * Plain data holder for a tax code with its rate and description.
 */
namespace Garrora.Accounting
{
	public class TaxCode
	{
		public string Code { get; set; }
		public double Rate { get; set; }
		public string Description { get; set; }
	}
}
