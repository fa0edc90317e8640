using System;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// The update service's customer record: the update channel a customer is on.
    /// </summary>
    public class CustomerUpdate
    {
        public enum eUpdateChannel
        {
            unknown
        }
    }

    /// <summary>
    /// The update service's record of a certificate customer: the features it may switch on.
    /// </summary>
    public class GalbeZoCustomerCertificateUpdate
    {
        public enum eFeature
        {
            skynetcertificatesV4,
            niceicqoil
        }
    }

    /// <summary>
    /// The template service's record of a customer's print template, as the transports copy it.
    /// </summary>
    public class GalbeZoCustomerPrintTemplate
    {
        public int ID { get; set; }
        public int Garrora4ID { get; set; }
        public string TemplateTitle { get; set; }
        public string TemplateType { get; set; }
        public string CompanyName { get; set; }
        public string ProductCode { get; set; }
        public bool Published { get; set; }
        public string SyncGUID { get; set; }
    }

    /// <summary>
    /// The template service's record of a live share session, as the transports copy it.
    /// </summary>
    public class GalbeZoCustomerPrintShareSession
    {
        public enum eShareStatus
        {
            None
        }

        public eShareStatus Status { get; set; }
        public string AssignedAgent { get; set; }
        public string CompanyName { get; set; }
        public string ContactEmail { get; set; }
        public string ServerPin { get; set; }
        public string SyncGUID { get; set; }
    }
}
