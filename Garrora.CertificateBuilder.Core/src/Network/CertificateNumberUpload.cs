using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// A local certificate number as sent to the number service. The service sets CreatedOnServer
    /// on each number it took into its own pool.
    /// </summary>
    public class CertificateNumber
    {
        public int LocalID { get; set; }
        public bool CreatedOnServer { get; set; }
        public int Number { get; set; }
        public int SoapOrderID { get; set; }
        public string TypeCode { get; set; }
        public string SchemaGUID { get; set; }
        public bool IsStartingNumber { get; set; }
    }

    /// <summary>
    /// The local numbers of one customer, uploaded so the number service can take over the
    /// numbering; the reply carries the numbers back and whether cloud numbering is now on.
    /// </summary>
    public class CertificateNumberUpload
    {
        public global::Core.eMinorFlavour ApplicationFlavour { get; set; }
        public string AccountNumber { get; set; }
        public string CompanyName { get; set; }
        public string ProductCode { get; set; }
        public List<CertificateNumber> Numbers { get; set; } = new List<CertificateNumber>();
        public bool HasCloudNumberSwitchedOn_Server { get; set; }

        public CertificateNumberUpload()
        {
        }

        public CertificateNumberUpload(global::Core.eMinorFlavour applicationFlavour)
        {
            ApplicationFlavour = applicationFlavour;
        }

        public void LoadNumbers(List<CertificateNumber> numbers)
        {
            Numbers.AddRange(numbers);
        }
    }
}
