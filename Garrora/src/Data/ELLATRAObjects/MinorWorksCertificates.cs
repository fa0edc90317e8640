/*
 * Maps certificates whose CertType is one of three listed values, joined to CertificateTypes for
 * their prefix, into instances of this class, one per reader row handed to LoadSpecificData.
 */
using System;
using System.Collections.Generic;
using Core;
using static Core.Db;
using Garrora.Printing;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
	public class MinorWorksCertificates : ELLATRAConversionPropertyBase
	{

		public int ID { get; set; }
		public string Title { get; set; }
		public string CertNo { get; set; }
        public string CertPrefix { get; set; }
		public DateTime? CertDate { get; set; }
		public string LocationOfWorkDone { get; set; }
		public string PostCodeOfworkDone { get; set; }
		/// <summary>
		/// Built from the loaded prefix and number: Prefix "A" with CertNo "17" gives "A/17". A
		/// NULL prefix is read as an empty string and gives "/17".
		/// </summary>
		public string CertificateReference
		{
			get
			{
				return CertPrefix + "/" + CertNo;
			}
		}

		public override string GetDataQuery
		{
			get
			{
				return "SELECT CertificateMain.[ID], [CertNo], [Title], [CertDate], [LocationOfWorkDone], [PostCodeOfWorkDone], [Prefix] From CertificateMain, CertificateTypes Where CertificateMain.CertType = CertificateTypes.ID and CertType in (100, 101, 116)";
			}
		}

		public override string GetCountQuery
		{
			get
			{
				return "select count(id) from CertificateMain Where CertType in (100, 101, 116)";
			}
		}

        public override void LoadSpecificData<T>(System.Data.Common.DbDataReader reader, List<T> list)
		{
			

			 // Ordinal 6 is the Prefix column added by the join, and the other ordinals follow the
			 // SELECT order, so reordering the query means changing these indexes too.
			 var a = new MinorWorksCertificates
            {
                ID = reader[0] as int? ?? default(int),
                CertNo = reader[1].ToString(),
                Title = reader[2].ToString(),
                CertDate = reader[3] as DateTime?,
                LocationOfWorkDone = reader[4].ToString(),
                PostCodeOfworkDone = reader[5].ToString(),
                CertPrefix = reader[6].ToString()
            };  

			list.Add(a as T);
            

		}
	}
}
