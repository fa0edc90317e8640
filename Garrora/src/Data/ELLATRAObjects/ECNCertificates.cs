/*
 * Maps the certificate rows of a single CertType into instances of this class, one per reader row
 * passed to LoadSpecificData.
 */
using System;
using System.Collections.Generic;
using Core;
using static Core.Db;
using Garrora.Printing;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
	public class ECNCertificates : ELLATRAConversionPropertyBase
	{

		public int ID { get; set; }
		public string Title { get; set; }
		public string CertNo { get; set; }
		public DateTime? CertDate { get; set; }
		public string LocationOfWorkDone { get; set; }
		public string PostCodeOfworkDone { get; set; }
		/// <summary>
		/// Joins prefix and number with a slash; with the default prefix and a CertNo of "42" it
		/// returns "ECN5/42".
		/// </summary>
		public string CertificateReference
		{
			get
			{
				return CertPrefix + "/" + CertNo;
			}
		}

        /// <summary>
        /// The data query has no prefix column, so loaded instances keep this default. Colour is
        /// likewise never set by the loader.
        /// </summary>
        public string CertPrefix { get; set; } = "ECN5";
        public string Colour { get; set; } = "Red";
		public override string GetDataQuery
		{
			get
			{
				return "SELECT [ID], [CertNo], [Title], [CertDate], [LocationOfWorkDone], [PostCodeOfWorkDone] From CertificateMain Where CertType = 117";
			}
		}

		public override string GetCountQuery
		{
			get
			{
				return "select count(id) from CertificateMain Where Complete = {true}";
			}
		}

        public override void LoadSpecificData<T>(System.Data.Common.DbDataReader reader, List<T> list)
		{
			

			 // CertDate is null when the column is NULL, because as DateTime? yields null for
			 // DBNull; text columns read as empty strings.
			 var a = new ECNCertificates
            {
                ID = reader[0] as int? ?? default(int),
                CertNo = reader[1].ToString(),
                Title = reader[2].ToString(),
                CertDate = reader[3] as DateTime?,
                LocationOfWorkDone = reader[4].ToString(),
                PostCodeOfworkDone = reader[5].ToString()
            };  

			list.Add(a as T);
            

		}
	}
}
