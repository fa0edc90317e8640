/*
 * Describes a read-only view of a certificate record on top of IXBase. It covers addresses and
 * postcodes, the company, engineers, the certificate number and reference, output flags such as
 * printed, emailed and PDF, job links and template details. Only DateLastUploaded and MergeStatus
 * have setters, so those two values are the only ones callers can change through this interface.
 */
using Garrora.Data.X;
using Garrora.Data_Classes.DBModels;
using System;
using System.Collections.Generic;

namespace Garrora.Data_Classes.X.Interfaces
{
    public interface IXCertificateData : IXBase
    {
        XAddress Address { get; }

        string AddressOneLine { get; }

        string InstallationCompanyName { get; }
        string InstallationAddressOneLine { get; }
        string InstallationPostcode { get; }
        string BaseColourHex { get; }

        DateTime? CertificateDate { get; }
        XCertificateNumber CertificateNumber { get; }
        string CertificateReference { get; }
        string CertNo { get; }
        XCompany Company { get; }

        string CompanyName { get; }
        bool Complete { get; }
        XContactSync ContactSync { get; }
        List<XContactSync> ContactSyncs { get; }
        DateTime? DateLastUploaded { get; set; }
        string Description { get; }
        List<XVJobLinker> EffectiveJobLinkers { get; }
        string EngineerName { get; }
        string Engineers { get; }
        string EngineersOneLine { get; }
        bool IsEmailed { get; }
        bool IsPDF { get; }
        bool IsPrinted { get; }
        bool IsTemplate { get; }
        /// <summary>
        /// JobLinkers, JobLinkers1 and JobLinkers2 are separate lists of XVJobLinker, and
        /// EffectiveJobLinkers is a fourth list of the same type.
        /// </summary>
        List<XVJobLinker> JobLinkers { get; }
        List<XVJobLinker> JobLinkers1 { get; }
        List<XVJobLinker> JobLinkers2 { get; }
        string JobNumbers { get; }
        string ModifiedUserNameNonSystem { get; }
        bool Locked { get; }
        string Postcode { get; }
        List<XPrintRecord> PrintRecords { get; }
        string ShortCode { get; }
        string Status { get; }
        string TemplateCategory { get; }
        string TemplateName { get; }
        string TotalEngineers { get; }
        bool Verified { get; }
        bool Void { get; }
        string InternalRef { get; }
        int ModifiedUserIDNonSystem { get; }
        string InstallationOccupier { get; }

        /// <summary>
        /// GarroraReportOptions gives this member the display caption Contractor Reference and two
        /// boolean flags.
        /// </summary>
        [GarroraReportOptions(true, false, "Contractor Reference")]
        string ContractorReference { get; }

        Garrora.Data.TCertificateData.eMergingStatus MergeStatus { get; set; }

        /// <summary>
        /// ServerCertificateNumber is an int, while CertNo and CertNo_Device are strings.
        /// </summary>
        int ServerCertificateNumber { get; }
        string CertNo_Device { get; }
        string SchemaGUID { get; }
        int JobNumber { get; }
        string UploadedJobNumber { get; }
    }
}
