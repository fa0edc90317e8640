/*
 * Maps an order row that also carries certificate type details such as colour, prefix and batch
 * size. It adds display helpers that row mapping skips, and rows come from SQL the caller
 * supplies.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MSoapOrder_CertificateType : MBase, IIsSoapOrder
	{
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
		public string Colour {get; set;}
		public string Prefix {get; set;}
		public int BatchSize {get; set;}

		[NonDBProperty()]
		public bool CanDownload
		{
			get
			{
				// An order can be downloaded only while it is unconfirmed.
				return !this.Confirmed;
			}
		}

		[NonDBProperty()]
		public string NumberRange
		{
			get
			{
				// StartNumber 1 and EndNumber 50 give 'Numbers 1-50'.
				return string.Format("Numbers {0}-{1}", this.StartNumber, this.EndNumber);
			}
		}

		[NonDBProperty()]
		public int TotalCerts
		{
			get
			{
				// The plain difference of the range ends: StartNumber 100 and EndNumber 199 give
				// 99.
				return (EndNumber - StartNumber);
			}
		}

		[NonDBProperty()]
		public string AccountNumberFormated
		{
			get
			{
				// Removes every leading zero, so '000120' gives '120', unlike the grouped-order
				// version, which removes only a '000' prefix.
				return AccountNumber.TrimStart(new char[] { '0' });
			}
		}

		public static List<MSoapOrder_CertificateType> GetList(string sqlText)
		{
			var getter = new MDBGetter<MSoapOrder_CertificateType>();
			return getter.GetList(sqlText);
		}
	}
}
