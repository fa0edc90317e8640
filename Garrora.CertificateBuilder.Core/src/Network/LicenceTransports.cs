using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// What the registration service answers to a check for new licences.
    /// </summary>
    public enum eGetLicenceReport
    {
        ReturnedNewLicences,
        NoNewLicecnes,
        UnableToLocateMachine,
        NetworkOrProxyFail
    }

    /// <summary>
    /// A product code the registration service issued in place of one held: the licences it
    /// gave before and gives now.
    /// </summary>
    public class NewLicenceCode
    {
        public global::Core.eMajorFlavour Major { get; set; }
        public global::Core.eMinorFlavour Minor { get; set; }
        public string LicenceCode { get; set; }
        public int PreviousNumberOfLicences { get; set; }
        public int NewNumberOfLicences { get; set; }
    }

    public class GetLicencesRequest
    {
        public string CompanyName { get; set; }
        public string DesktopLicenceCode { get; set; }
        public string TabletLicenceCode { get; set; }
        public global::Core.eMinorFlavour MinorFlavour { get; set; }
    }

    public class GetLicencesResponse
    {
        public eGetLicenceReport Report { get; set; }
        public string CompanyName { get; set; }
        public List<NewLicenceCode> NewLicenceCodes { get; set; } = new List<NewLicenceCode>();
    }
}

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// A request to the registration service for a demo product code for this machine.
    /// </summary>
    public class DemoCodeRequest
    {
        public string CompanyName { get; set; }
        public global::Core.eMajorFlavour Major { get; set; }
        public global::Core.eMinorFlavour Minor { get; set; }
        public string Contact { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
        public int Licences { get; set; }
        public string IP { get; set; }
        public string MachineName { get; set; }
    }
}
