namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// The registration service's answer to a registration request. Unknown (the default) is no
    /// answer at all, so only an explicit Success registers.
    /// </summary>
    public enum eRegistrationResult
    {
        Unknown = 0,
        Success,
        CantFindEllatraDetails,
        CantFindOrderDetails,
        BlankEllatraDetailsSupplied,
        NotSupportUserMatch,
        NoValidSupport
    }

    /// <summary>
    /// The registration service's reply: its answer and, on success, the licence codes issued to
    /// the company.
    /// </summary>
    public class RegistationResult
    {
        public eRegistrationResult RegistrationResult { get; set; }
        public string CompanyName { get; set; }
        public string DesktopLicenceCode { get; set; }
        public string TabletLicenceCode { get; set; }
    }

    /// <summary>
    /// An existing customer's registration: the company, the desktop licence code it holds and
    /// its account (NIC) number.
    /// </summary>
    public class ActivationData
    {
        public string CompanyName { get; set; }
        public string DesktopLicenceCode { get; set; }
        public string NICNumber { get; set; }
        public global::Core.eMinorFlavour MinorFlavour { get; set; }
    }

    /// <summary>
    /// A new customer's registration from the order: account (NIC) number, order number and
    /// email address.
    /// </summary>
    public class RegistrationViaOrderDetails
    {
        public string NICNumber { get; set; }
        public string OrderNumber { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// A registration made for a customer: its id, account (NIC) number, company and the
    /// desktop and tablet licences it holds.
    /// </summary>
    public class RegistrationDetails
    {
        public int Garrora4ID { get; set; }
        public string NICNumber { get; set; }
        public string CompanyName { get; set; }
        public int DesktopLicences { get; set; }
        public int TabletLicences { get; set; }
    }
}
