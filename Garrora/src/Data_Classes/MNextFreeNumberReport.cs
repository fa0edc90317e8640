/*
 * Reports, for each SchemaGUID, the next certificate number for one company and application
 * flavour: the highest used CertificateNumber plus one, so used numbers up to 120 give 121.
 * Numbers not marked Used are ignored, and a schema with no used numbers yields no row.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MNextFreeNumberReport : MBase
	{
		public int NextNumber { get; set; }
		public string SchemaGUID { get; set; }

		public static List<MNextFreeNumberReport> GetList(int garroraCompanyID, Core.eMinorFlavour flavour)
		{
			string sqlText = Sql.Format("select max(CertificateNumber)+1 as NextNumber, SchemaGUID \r\n" + 
				"                            from ServerCertificateNumber \r\n" + 
				"                            where Used = 1 and GarroraCompanyID = {0}  and ApplicationMinorFlavour='{1}' \r\n" + 
				"                        Group by SchemaGUID", garroraCompanyID, flavour.ToString());
			MDBGetter<MNextFreeNumberReport> getter = new MDBGetter<MNextFreeNumberReport>();
			return getter.GetList(sqlText);
		}
	}
}
