/*
 * Parameter classes that carry input for certificate-building operations. A shared base holds the
 * certificate id and a flag for a hidden database. Three derived classes add company and address
 * ids, edit state or naming fields, and each implements ICertificateSourceData so it can be passed
 * wherever that interface is expected.
 */
using Garrora.CertificateBuilder.Core.Controls;

namespace NorvaRo.BuildCertificate
{
    public class Params
    {
        public int CertificateID { get; set; }
        public bool isDBHidden { get; set; }
    }

    public class AddCompanyParams : Params, ICertificateSourceData
    {
        /// <summary>
        /// Nullable here, unlike in the edit classes, so an add request can carry no existing
        /// company id.
        /// </summary>
        public int? CompanyID { get; set; }
        public string NewCompanyName { get; set; }
        /// <summary>
        /// Starts as true, so a new instance has it set unless the caller assigns false.
        /// </summary>
        public bool useID { get; set; } = true;
        public bool compact { get; set; }
    }

    public class EditSiteParams : Params, ICertificateSourceData
    {
        public int CompanyID { get; set; }
        public int AddressID { get; set; }
        public DBLookupControl.eEditState EditState { get; set; }
    }

    public class EditCompanyParams : Params, ICertificateSourceData
    {
        public int CompanyID { get; set; }
        public int AddressID { get; set; }
        public DBLookupControl.eEditState EditState { get; set; }
        public string OperationObjectType { get; set; }
    }
}
