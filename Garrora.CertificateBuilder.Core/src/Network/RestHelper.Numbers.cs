using RestSharp;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// The vendor service's cloud certificate numbers: the next number for a certificate, the
    /// receipt once the certificate holds it, and giving a number back.
    /// </summary>
    public partial class RestHelper
    {
        public CertificateNumberResponse RequestNextNumber(CertificateNumberRequest numberRequest)
        {
            return PostNumbers<CertificateNumberResponse>("numbers/next", numberRequest);
        }

        /// <summary>
        /// Tells the service that the certificate now holds the number (its hash matches).
        /// </summary>
        public bool SendRequestNextNumberReceipt(CertificateNumberReceiptRequest receipt)
        {
            return PostAccepted("numbers/receipt", receipt);
        }

        public CertificateNumberRemovalResponse RemoveCertificateNumber(CertificateNumberRemovalRequest removalRequest)
        {
            return PostNumbers<CertificateNumberRemovalResponse>("numbers/remove", removalRequest);
        }

        private T PostNumbers<T>(string resource, object body) where T : class
        {
            RestRequest request = new RestRequest(resource, Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(body);
            return Execute<T>(request);
        }
    }

    /// <summary>
    /// A certificate asking for its next number: the account, the certificate and its type, and
    /// who asks from which device.
    /// </summary>
    public class CertificateNumberRequest
    {
        public global::Core.eMinorFlavour ApplicationFlavour { get; set; }
        public string AccountNumber { get; set; }
        public string CertificateSyncGUID { get; set; }
        public string CompanyName { get; set; }
        public string ProductCode { get; set; }
        public string DatabaseGUID { get; set; }
        public string DeviceID { get; set; }
        public string ItemCode { get; set; }
        public int LoggedInUserID { get; set; }
        public string LoggedInUserName { get; set; }
        public string SchemaGUID { get; set; }
        public bool IsCustomNumber { get; set; }
    }

    public class CertificateNumberResponse
    {
        public enum eResponseStatus
        {
            Unknown,
            Success,
            NoNumbersForAccount,
            AccountIdentifyingDetailsMissing,
            FailCreateNumber
        }

        public eResponseStatus Status { get; set; }
        public int CertificateNumber { get; set; }
        public int ServerID { get; set; }
    }

    public class CertificateNumberReceiptRequest
    {
        public string ClientHash { get; set; }
        public int ServerID { get; set; }
        public string AccountNumber { get; set; }
        public string CompanyName { get; set; }
        public string ProductCode { get; set; }
    }

    /// <summary>
    /// A certificate giving its number back: the account, the certificate's server id and the
    /// hash sent in the receipt.
    /// </summary>
    public class CertificateNumberRemovalRequest
    {
        public string AccountNumber { get; set; }
        public string CertificateSyncGUID { get; set; }
        public string CompanyName { get; set; }
        public string ProductCode { get; set; }
        public int LoggedInUserID { get; set; }
        public string LoggedInUserName { get; set; }
        public int ServerID { get; set; }
        public string CertificateHash { get; set; }
        public global::Core.eMinorFlavour ApplicationFlavour { get; set; }
    }

    public class CertificateNumberRemovalResponse
    {
        public enum eResponseStatus
        {
            Unknown,
            RemovedSuccess,
            RemovedSuccessAFFECTEDCERT,
            RemovedSuccessSINGLEDEVICE
        }

        public eResponseStatus Status { get; set; }
    }
}
