using System;
using System.Configuration;
using System.Net;
using Newtonsoft.Json;
using RestSharp;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// Calls the vendor REST service. Its address comes from the GarroraRestService setting
    /// (appSettings of the program's .config file); nothing is called while it is blank.
    /// </summary>
    public partial class RestHelper
    {
        public const string SERVICE_SETTING = "GarroraRestService";

        private static RestHelper _instance;
        private readonly string _serviceUrl;

        private RestHelper()
        {
            _serviceUrl = ConfigurationManager.AppSettings[SERVICE_SETTING];
        }

        /// <summary>
        /// The shared instance; newInstance makes a fresh one that reads the setting again.
        /// </summary>
        public static RestHelper GetInstance(bool newInstance = false)
        {
            if (_instance == null || newInstance)
            {
                _instance = new RestHelper();
            }
            return _instance;
        }

        /// <summary>
        /// A server's share, published under a PIN so clients can find it.
        /// </summary>
        public class ServerShareData
        {
            public string Pin { get; set; }
            public string Location { get; set; }
        }

        /// <summary>
        /// Publishes the share under the PIN. Returns the PIN the service keeps it under, which
        /// differs from the one asked for when that one is taken.
        /// </summary>
        public string RegisterServerShare(string pin, string location)
        {
            RestRequest request = new RestRequest("setup/servershare", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(new ServerShareData { Pin = pin, Location = location });

            ServerShareData reply = Execute<ServerShareData>(request);
            return string.IsNullOrEmpty(reply?.Pin) ? pin : reply.Pin;
        }

        /// <summary>
        /// The share published under the PIN, or null when there is none.
        /// </summary>
        public string GetServerShare(string pin)
        {
            RestRequest request = new RestRequest("setup/servershare/{pin}", Method.GET);
            request.AddUrlSegment("pin", pin);

            return Execute<ServerShareData>(request)?.Location;
        }

        /// <summary>
        /// Asks the number service whether a certificate number it issued belongs to this
        /// certificate; null when the service does not know the number.
        /// </summary>
        public CertificateValidationResponse ValidateServerCertificateNumber(CertificateValidationRequest request)
        {
            RestRequest restRequest = new RestRequest("certificates/validatenumber", Method.POST);
            restRequest.JsonSerializer = new RestSerialisation();
            restRequest.AddJsonBody(request);

            return Execute<CertificateValidationResponse>(restRequest);
        }

        /// <summary>
        /// The notifications the vendor publishes (software updates, news, messages) with a server
        /// ID above minID; none when the service has none.
        /// </summary>
        public System.Collections.Generic.List<NotificationItemModel> GetNotifications(int minID)
        {
            RestRequest request = new RestRequest("notifications/{minid}", Method.GET);
            request.AddUrlSegment("minid", minID);

            return Execute<System.Collections.Generic.List<NotificationItemModel>>(request) ?? new System.Collections.Generic.List<NotificationItemModel>();
        }

        /// <summary>
        /// Hands the local numbers to the number service; its reply holds the numbers it took
        /// (CreatedOnServer) and whether cloud numbering is on.
        /// </summary>
        public CertificateNumberUpload UploadClientCertificatesForConversion(CertificateNumberUpload upload)
        {
            RestRequest request = new RestRequest("certificates/uploadnumbers", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(upload);

            return Execute<CertificateNumberUpload>(request);
        }

        public class ShellAccessData
        {
            public string AccessCode { get; set; }
            public bool Granted { get; set; }
        }

        /// <summary>
        /// Asks the support service whether the access code opens the support shell; only a
        /// reply that grants it does.
        /// </summary>
        public bool CheckShellAccess(string accessCode)
        {
            RestRequest request = new RestRequest("support/shellaccess", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(new ShellAccessData { AccessCode = accessCode });

            ShellAccessData reply = Execute<ShellAccessData>(request);
            return reply != null && reply.Granted;
        }

        /// <summary>
        /// Asks the registration service whether more (or fewer) licences were bought for the
        /// codes held. A failed call answers NetworkOrProxyFail.
        /// </summary>
        public GetLicencesResponse CheckForNewLicences(string companyName, string desktopLicenceCode, string tabletLicenceCode, global::Core.eMinorFlavour minorFlavour)
        {
            RestRequest request = new RestRequest("licences/check", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(new GetLicencesRequest
            {
                CompanyName = companyName,
                DesktopLicenceCode = desktopLicenceCode,
                TabletLicenceCode = tabletLicenceCode,
                MinorFlavour = minorFlavour
            });

            try
            {
                return Execute<GetLicencesResponse>(request) ?? new GetLicencesResponse { Report = eGetLicenceReport.UnableToLocateMachine, CompanyName = companyName };
            }
            catch (Exception)
            {
                return new GetLicencesResponse { Report = eGetLicenceReport.NetworkOrProxyFail, CompanyName = companyName };
            }
        }

        public class DemoCodeData
        {
            public string ProductCode { get; set; }
        }

        /// <summary>
        /// Asks the registration service for a demo product code; null when it issues none. The
        /// code is checked by Core.Licensing.Activation like any other.
        /// </summary>
        public string GetDemoProductKey(DemoCodeRequest request)
        {
            RestRequest restRequest = new RestRequest("registration/democode", Method.POST);
            restRequest.JsonSerializer = new RestSerialisation();
            restRequest.AddJsonBody(request);

            return Execute<DemoCodeData>(restRequest)?.ProductCode;
        }

        /// <summary>
        /// Registers a new customer from its order details; null when the service has no answer.
        /// </summary>
        public RegistationResult RegisterUsingNICOrder(RegistrationViaOrderDetails details)
        {
            return PostRegistration("registration/order", details);
        }

        /// <summary>
        /// Creates a registration with the given licences; the result holds its licence codes.
        /// </summary>
        public RegistationResult CreateRegistration(RegistrationDetails details)
        {
            return PostRegistration("registration/create", details);
        }

        /// <summary>
        /// Registers an existing customer from its licence code and account number.
        /// </summary>
        public RegistationResult GetRegistrationDetails(ActivationData data)
        {
            return PostRegistration("registration/details", data);
        }

        /// <summary>
        /// Registers a customer from its licence code for the flavour named in the data, with no
        /// account number.
        /// </summary>
        public RegistationResult GetRegistrationDetails_Generic(ActivationData data)
        {
            return PostRegistration("registration/generic", data);
        }

        private RegistationResult PostRegistration(string resource, object body)
        {
            RestRequest request = new RestRequest(resource, Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(body);

            return Execute<RegistationResult>(request);
        }

        /// <summary>
        /// Runs one of the service's maintenance helpers (the debug menu's "Web Service Helper"),
        /// named by its number; returns the service's reply, or null when it has no such helper.
        /// </summary>
        public object Helper(int helperNumber)
        {
            RestRequest request = new RestRequest("support/helper/{number}", Method.POST);
            request.AddUrlSegment("number", helperNumber);

            return Execute<object>(request);
        }

        private T Execute<T>(RestRequest request) where T : class
        {
            if (string.IsNullOrWhiteSpace(_serviceUrl))
            {
                throw new InvalidOperationException(string.Format("The address of the REST service is not set ({0})", SERVICE_SETTING));
            }

            IRestResponse response = new RestClient(_serviceUrl).Execute(request);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            if (!response.IsSuccessful)
            {
                throw new ApplicationException(response.ErrorMessage ?? string.Format("The REST service answered {0}", (int)response.StatusCode));
            }

            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }

    /// <summary>
    /// A certificate number issued by the number service, with what identifies the certificate
    /// and the customer it was issued to.
    /// </summary>
    public class CertificateValidationRequest
    {
        public string AccountNumber { get; set; }
        public string CompanyName { get; set; }
        public string ProductCode { get; set; }
        public int CertificateNumber { get; set; }
        public int ServerId { get; set; }
        public string ClientDataHash { get; set; }
        public global::Core.eMinorFlavour ApplicationFlavour { get; set; }
    }

    public class CertificateValidationResponse
    {
        public enum eState
        {
            Unknown,
            IsValid,
            IsInvalid
        }

        public eState State { get; set; }
    }
}
