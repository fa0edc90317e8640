/*
 * Searches SoapOrders by partial order reference and returns up to 50 groups of account, reference
 * and order day, each with a count of its orders, newest day first.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MSoapOrderGroupedOrderRef : MBase
	{
		public string OrderRef { get; set; }
		public string AccountNumber { get; set; }

		[NonDBProperty()]
		public string AccountNumberFormated
		{
			get
			{
				string acctNumber = AccountNumber;
				// Only one '000' prefix is removed: '000123' gives '123', and '0000123' gives
				// '0123'.
				if (!string.IsNullOrEmpty(acctNumber) && acctNumber.StartsWith("000"))
				{
					acctNumber = acctNumber.Remove(0, 3);
				}
				return acctNumber;
			}
		}

		public DateTime OrderDate { get; set; }
		public int CountOfOrders { get; set; }

		public static List<MSoapOrderGroupedOrderRef> GetList(string searchValue)
		{
			// This shared flag is set before formatting a query that uses Cast.
			Sql.allowCASTs = true;
			string sqlText = Sql.Format("Select top 50 AccountNumber, OrderRef, Cast(OrderDate As Date) as OrderDate, count(id) as CountOfOrders " +
				"From SoapOrders Where (CertTypeEdition > 17 Or SoapOrders.ItemCode = '6325' Or SoapOrders.ItemCode = '6001') and OrderRef like '%{0}%' Group By AccountNumber, OrderRef, Cast(OrderDate As Date) Order By Cast(OrderDate As Date) Desc",
				searchValue);
			var getter = new MDBGetter<MSoapOrderGroupedOrderRef>();
			return getter.GetList(sqlText);
		}
	}
}
