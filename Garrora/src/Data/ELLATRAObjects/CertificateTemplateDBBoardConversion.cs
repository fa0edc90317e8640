/*
 * Reads certificate rows flagged as templates, joined to their certificate type for the prefix,
 * into instances of this class. GetDataQuery and GetCountQuery supply the SQL. LoadSpecificData
 * turns the current row of a reader over that query into one new instance and appends it to the
 * caller's list.
 */
using System.Collections.Generic;
using Core;
using static Core.Db;
using Garrora.Printing;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
	public class CertificateTemplateDBBoardConversion : ELLATRAConversionPropertyBase
	{

		public int ID { get; set; }
		public string TemplateDescription { get; set; }
		public string TemplateCategory { get; set; }
        public string ClientName { get; set; }
        public string LocationOfWorkDone { get; set; }
        public string CertPrefix { get; set; }
		public string OverrideName { get; set; }

		public override string GetDataQuery
		{
			get
			{
				return "Select CertificateMain.ID, TemplateDescription, TemplateCategory, ClientName, LocationOfWorkDone, CertificateTypes.Prefix From(CertificateMain inner join CertificateTypes on (CertificateTypes.ID = CertificateMain.CertType)) Where Template <> 0";
			}
		}

		public override string GetCountQuery
		{
			get
			{
				return "Select count(id) from CertificateMain Where Template <> 0";
			}
		}

        public override void LoadSpecificData<T>(System.Data.Common.DbDataReader reader, List<T> list)
		{
			 // Ordinals follow the SELECT order, so CertPrefix comes from column 5,
			 // CertificateTypes.Prefix. A NULL or non-Int32 ID becomes 0, and a NULL text column
			 // becomes an empty string through DBNull.ToString.
			 var a = new CertificateTemplateDBBoardConversion
            {
                ID = reader[0] as int? ?? default(int),
                TemplateDescription = reader[1].ToString(),
                TemplateCategory = reader[2].ToString(),
                ClientName = reader[3].ToString(),
                LocationOfWorkDone = reader[4].ToString(),
                CertPrefix = reader[5].ToString()
            };  

			// T must be this class or one of its bases; for any other T, the as cast yields null
			// and a null entry is appended.
			list.Add(a as T);
		}
	}
}
