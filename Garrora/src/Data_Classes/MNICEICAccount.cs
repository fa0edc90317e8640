/*
 * Loads the accounts rows for one GarroraID, mapping columns onto the three database properties.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MNICEICAccount : MBase
	{
		public string CompanyName { get; set; }
		public int GarroraID { get; set; }
		public string ELLATRA_AccountNumber { get; set; }

		/// <summary>
		/// Excluded from row mapping, so it keeps its default unless code sets it.
		/// </summary>
		[NonDBProperty]
		public int GarroraCustomerID { get; set; }

		public static List<MNICEICAccount> GetAccounts(int garroraID)
		{
			string sqlText = string.Format("select * from accounts where GarroraID ={0}",garroraID);
			MDBGetter<MNICEICAccount> getter = new MDBGetter<MNICEICAccount>();
			return getter.GetList(sqlText);
		}
	}
}
