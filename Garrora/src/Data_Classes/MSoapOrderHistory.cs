/*
 * Maps SoapOrderHistory rows, each recording a status change with the previous and new
 * eOrderStatus and download details. Rows load from SQL the caller supplies or for a single order.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MSoapOrderHistory : MBase
	{
		public int ID {get; set;}
		public int ForeignID {get; set;}
		public string ForeignTable {get; set;}
		public int ModifiedUserID {get; set;}
		/// <summary>
		/// Nullable, so a DBNull date stays null.
		/// </summary>
		public DateTime? HistoryDate {get; set;}
		public string DownloadDatabaseGUID {get; set;}
		public string DownloadUserName {get; set;}
		public string DownloadMachineName {get; set;}
		public MSoapOrder.eOrderStatus PreviousOrderStatus {get; set;}
		public MSoapOrder.eOrderStatus NewOrderStatus {get; set;}
		public string Notes {get; set;}

		public static List<MSoapOrderHistory> GetList(string sqlText)
		{
			var getter = new MDBGetter<MSoapOrderHistory>();
			return getter.GetList(sqlText);
		}

		public static List<MSoapOrderHistory> GetListForOrder(int OrderID)
		{
			// Returns only history rows whose ForeignTable is 'SoapOrders' and whose ForeignID is
			// this order's ID.
			string sqlText = Sql.Format("Select * From SoapOrderHistory Where ForeignID = {0} and ForeignTable = '{1}'", OrderID, "SoapOrders");
			var getter = new MDBGetter<MSoapOrderHistory>();
			return getter.GetList(sqlText);
		}
	}
}
