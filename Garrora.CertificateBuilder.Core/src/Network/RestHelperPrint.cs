using System;
using System.Configuration;
using System.Net;
using Newtonsoft.Json;
using RestSharp;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// Calls the print part of the vendor REST service (the company logo printed on the cloud's
    /// certificates). Its address is the GarroraRestService setting, as for RestHelper.
    /// </summary>
    public class RestHelperPrint
    {
        private static RestHelperPrint _instance;
        private readonly string _serviceUrl;

        private RestHelperPrint()
        {
            _serviceUrl = ConfigurationManager.AppSettings[RestHelper.SERVICE_SETTING];
        }

        public static RestHelperPrint GetInstance()
        {
            return _instance ?? (_instance = new RestHelperPrint());
        }

        /// <summary>
        /// Hands the company logo to the service; null when the service has no such call.
        /// </summary>
        public CompanyLogoResponse UploadCompanyLogo(CompanyLogoRequest logo)
        {
            if (string.IsNullOrWhiteSpace(_serviceUrl))
            {
                throw new InvalidOperationException(string.Format("The address of the REST service is not set ({0})", RestHelper.SERVICE_SETTING));
            }

            RestRequest request = new RestRequest("print/companylogo", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(logo);

            IRestResponse response = new RestClient(_serviceUrl).Execute(request);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            if (!response.IsSuccessful)
            {
                return new CompanyLogoResponse { Success = false, Message = response.ErrorMessage ?? string.Format("The REST service answered {0}", (int)response.StatusCode) };
            }

            return JsonConvert.DeserializeObject<CompanyLogoResponse>(response.Content);
        }
    }

    /// <summary>
    /// A company logo (as base 64) for the cloud's certificates of one customer.
    /// </summary>
    public class CompanyLogoRequest
    {
        public global::Core.eMinorFlavour RequestingApplicationFlavour { get; set; }
        public string Base64Data { get; set; }
        public string ClientID { get; set; }
        public string CompanyName { get; set; }
        public string ProductCode { get; set; }
    }

    public class CompanyLogoResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
