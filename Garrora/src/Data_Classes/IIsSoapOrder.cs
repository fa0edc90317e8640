/*
 * Describes a settable order record. It holds the account, reference and date, and a StartNumber
 * to EndNumber range for one item code. It also holds confirmation and email flags, a status from
 * MSoapOrder.eOrderStatus, and the machine, user and database behind the download.
 */
using Garrora.Data_Classes.DBModels;
using System;

namespace Garrora.Data_Classes
{
    public interface IIsSoapOrder
    {
        int ID { get; set; }
        string AccountNumber { get; set; }
        string OrderRef { get; set; }
        DateTime OrderDate { get; set; }
        int StartNumber { get; set; }
        int EndNumber { get; set; }
        string ItemCode { get; set; }
        string Description { get; set; }
        int CertificateRegistrationsID { get; set; }
        int SystemVersion { get; set; }
        bool Confirmed { get; set; }
        bool EmailSent { get; set; }
        MSoapOrder.eOrderStatus OrderStatus { get; set; }
        string DownloadMachineName { get; set; }
        string DownloadUserName { get; set; }
        string DownloadDatabaseGUID { get; set; }
        /// <summary>
        /// The nullable members, such as CertTypeEdition, DownloadTimeStamp and DateModified, may
        /// hold no value.
        /// </summary>
        int? CertTypeEdition { get; set; }
        DateTime? DownloadTimeStamp { get; set; }
        string GarroraModifiedUserName { get; set; }
        DateTime? DateModified { get; set; }
        string Prefix { get; set; }
    }
}
