/*
 * Maps rows of the CertificateTypes table onto properties and loads lists either from SQL the
 * caller supplies or from a fixed filter.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MCertificateTypes : MBase
	{
		public int ID {get; set;}
		public string Prefix {get; set;}
		public string Description {get; set;}
		public string Colour {get; set;}
		public string Edition {get; set;}
		public string ItemCode {get; set;}
		public int BatchSize {get; set;}
		/// <summary>
		/// Nullable, so a DBNull release date leaves it null.
		/// </summary>
		public DateTime? ReleaseDate {get; set;}
		public int AmendmentValue {get; set;}
		public int AmendmentYear {get; set;}
		public string CategoryDescription {get; set;}
		public DateTime DateAdded {get; set;}
		public DateTime DateModified {get; set;}

		public static List<MCertificateTypes> GetList(string sqlText)
		{
			var getter = new MDBGetter<MCertificateTypes>();
			return getter.GetList(sqlText);
		}

		public static List<MCertificateTypes> GetList()
		{
			// Drops deleted rows, rows with no edition, and editions '17' and '17.1', so only the
			// other editions are returned.
			string sqlText = Sql.Format("Select * From CertificateTypes Where Edition != '17' And Edition Is Not Null And Edition != '17.1' And Deleted = 0");
			var getter = new MDBGetter<MCertificateTypes>();
			return getter.GetList(sqlText);
		}

	}
}
