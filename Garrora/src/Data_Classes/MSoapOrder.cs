/*
 * Represents one SoapOrders row, including the order's certificate number range and its download
 * and status details. Static loaders run SQL the caller supplies or fetch a single row by ID
 * through MDBGetter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MSoapOrder : MBase, IIsSoapOrder
	{
	    /// <summary>
	    /// MBase.Read accepts either the stored number or the member name for status columns, so
	    /// the numeric values here must match what the table holds.
	    /// </summary>
	    public enum eOrderStatus
		{
			AwaitingPickup = 0,
			InProgress = 1,
			Created = 2,
			CreatedOnServer = 3,
			RejectedForELLATRA = 4,
			Refunded = 5,
			Moved = 6
		}

		public int ID {get; set;}
		public string AccountNumber {get; set;}
		public string OrderRef {get; set;}
		public DateTime OrderDate {get; set;}
		public int StartNumber {get; set;}
		public int EndNumber {get; set;}
		public string ItemCode {get; set;}
		public string Description {get; set;}
		public int CertificateRegistrationsID {get; set;}
		public int SystemVersion {get; set;}
		public bool Confirmed {get; set;}
		public bool EmailSent {get; set;}
		public MSoapOrder.eOrderStatus OrderStatus {get; set;}
		public string DownloadMachineName {get; set;}
		public string DownloadUserName {get; set;}
		public string DownloadDatabaseGUID {get; set;}
		public int? CertTypeEdition {get; set;}
		public DateTime? DownloadTimeStamp {get; set;}
		public string GarroraModifiedUserName {get; set;}
		public DateTime? DateModified {get; set;}
		public string Prefix {get; set;}

		/// <summary>
		/// An order can be downloaded only while it is unconfirmed.
		/// </summary>
		[NonDBProperty()]
		public bool CanDownload
		{
			get
			{
				return !this.Confirmed;
			}
		}

		[NonDBProperty()]
		public string NumberRange
		{
			get
			{
				// StartNumber 100 and EndNumber 199 give 'Numbers 100-199'.
				return string.Format("Numbers {0}-{1}", this.StartNumber, this.EndNumber);
			}
		}

		public static List<MSoapOrder> GetList(string sqlText)
		{
			var getter = new MDBGetter<MSoapOrder>();
			return getter.GetList(sqlText);
		}

		/// <summary>
		/// Returns null when no SoapOrders row has this ID.
		/// </summary>
		public static MSoapOrder GetSingle(int ID)
		{
			var getter = new MDBGetter<MSoapOrder>();
			string sqlText = Sql.Format("select * from SoapOrders where id ={0}",ID);
			return getter.GetSingle(sqlText);
		}

	    public MSoapOrder()
	    {
	    }
	}
}
