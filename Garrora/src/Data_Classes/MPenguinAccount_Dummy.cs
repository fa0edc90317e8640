/*
 * Loads every non-archived row of the Accounts table, selecting five named columns that map onto
 * the properties of the same names; archived accounts never appear in the list.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MPenguinAccount_Dummy : MBase
	{
		public int ID {get; set;}
		public int GarroraID {get; set;}
		public string CompanyName {get; set;}
		public string ELLATRA_AccountNumber {get; set;}
		public string CertificateOrders_EmaillAddress {get; set;}

		public static List<MPenguinAccount_Dummy> GetList()
		{
			string sqlText = "select ID, GarroraID, CompanyName, ELLATRA_AccountNumber, CertificateOrders_EmaillAddress from Accounts where Archived = 0";
			var getter = new MDBGetter<MPenguinAccount_Dummy>();
			return getter.GetList(sqlText);
		}
	}
}
