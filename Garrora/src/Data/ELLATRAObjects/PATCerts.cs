/*
 * Loads each PATJobMain row into an instance, one per LoadSpecificData call, with the job number
 * and job date filling the certificate number and date.
 */
using System.Collections.Generic;
using Core;
using static Core.Db;
using Garrora.Printing;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
	public class PATCerts : ELLATRAConversionPropertyBase
	{

		public int ID { get; set; }
		public string CertificateNumber { get; set; }
		public string CeritifcateDate { get; set; }


		public override string GetDataQuery
		{
			get
			{
				return "Select ID, [JobNo], [JobDate] From PATJobMain";
			}
		}

		public override string GetCountQuery
		{
			get
			{
				return "select count(id) from PATJobMain";
			}
		}

        public override void LoadSpecificData<T>(System.Data.Common.DbDataReader reader, List<T> list)
		{

			 // JobDate is stored through ToString, so a date value becomes text in the current
			 // culture's format and NULL becomes an empty string.
			 var a = new PATCerts
            {
                ID = reader[0] as int? ?? default(int),
                CertificateNumber = reader[1].ToString(),
                CeritifcateDate = reader[2].ToString()
            };  

			list.Add(a as T);
            

		}
	}
}
