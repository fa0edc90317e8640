/*
 * Loads only those distribution boards whose certificate in CertificateMain is marked as a
 * template, mapping each reader row to one instance through LoadSpecificData. The count query uses
 * the same join and filter, so its result matches the number of rows the data query returns.
 */
using System.Collections.Generic;
using Core;
using static Core.Db;
using Garrora.Printing;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
	public class DistributionBoardsTemplate : ELLATRAConversionPropertyBase
	{

	    public int ID { get; set; }
        public string Description { get; set; }
        public string ShortCode { get; set; }

		public override string GetDataQuery
		{
			get
			{
				return "Select DistributionBoards.ID, [CircuitDetailsLocationOfDistributionBoard], [CircuitDetailsDistributionBoardDesignation] From DistributionBoards Inner Join CertificateMain as Cert on Cert.ID = DistributionBoards.CertID where Cert.Template <> 0";
			}
		}

		public override string GetCountQuery
		{
			get
			{
				return "select count(DistributionBoards.id) from DistributionBoards Inner Join CertificateMain as Cert on Cert.ID = DistributionBoards.CertID where Cert.Template <> 0";
			}
		}

        public override void LoadSpecificData<T>(System.Data.Common.DbDataReader reader, List<T> list)
		{
			

			 // Uses the same mapping as DistributionBoards: location goes to Description and
			 // designation to ShortCode, with a NULL or non-Int32 ID read as 0.
			 var a = new DistributionBoardsTemplate
            {
                ID = reader[0] as int? ?? default(int),
                Description = reader[1].ToString(),
                ShortCode = reader[2].ToString()
            };  

			list.Add(a as T);
            

		}
	}
}
