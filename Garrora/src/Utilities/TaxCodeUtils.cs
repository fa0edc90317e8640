/*
 * Returns the ID of the first tax code matching the company's labour code, or the global labour
 * setting when there is no company; gives null if none matches.
 */
namespace Garrora.Utilities
{
	public class TaxCodeUtils
	{
		public static int? GetDefaultTaxCodeId(Garrora.Interfaces.IHasCompany costSheet)
		{
			int taxCodeToUse = Settings.Tax.LabourTaxCode;

			if(costSheet?.Company != null)
				taxCodeToUse = costSheet.Company.LabourVATCode;

			var taxCode = Garrora.Data.TTaxCode.GetList().Find(o => o.Code == taxCodeToUse);

			if(taxCode != null)
				return taxCode.ID;

			return null;
		}
	}
}
