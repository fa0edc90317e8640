using System.Collections.Generic;
using Garrora.CertificateBuilder.Core.Calculation.Calculators;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Network.CertificateTemplateMappingTransports;
using Garrora.Data;
using NorvaRo.Helpers;
using RestSharp;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// The vendor service's certificate template calls: the packs and templates a licence may
    /// use, single templates, categories, the MaxZs breaker tables, the cert tool lookups, the
    /// template maps, and the certificate number orders.
    /// </summary>
    public partial class RestHelper
    {
        /// <summary>
        /// The template packs the activation code gives access to.
        /// </summary>
        public List<CertificatePack> GetCertificatePacks(string activationCode)
        {
            RestRequest request = new RestRequest("templates/packs", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(new CertificateSchemaRequest { ActivationCode = activationCode });

            return Execute<List<CertificatePack>>(request) ?? new List<CertificatePack>();
        }

        /// <summary>
        /// The templates (without their schema data) of one pack, for this client version.
        /// </summary>
        public List<VerifiedSchema> GetInstalledCertificateSchemas(TVerifiedTemplate.eTemplateType type, bool onlyPublished, bool includeData, TVerifiedTemplatePack pack, string clientVersion)
        {
            return PostSchemaRequest("templates/pack", new CertificateSchemaRequest
            {
                TemplateType = type,
                OnlyPublished = onlyPublished,
                IncludeData = includeData,
                PackGuid = pack?.PackGuid,
                GroupID = pack?.CertificateGroupID ?? 0,
                ClientVersion = clientVersion
            });
        }

        /// <summary>
        /// The templates the activation code gives access to that are missing from, or newer
        /// than, the GUID/version list sent.
        /// </summary>
        public List<VerifiedSchema> GetAllUpdatedCerts(TVerifiedTemplate.eTemplateType type, bool onlyPublished, bool includeData, string activationCode, List<SchemaVersionData> currentVersions, string clientVersion)
        {
            return PostSchemaRequest("templates/updated", new CertificateSchemaRequest
            {
                TemplateType = type,
                OnlyPublished = onlyPublished,
                IncludeData = includeData,
                ActivationCode = activationCode,
                CurrentVersions = currentVersions,
                ClientVersion = clientVersion
            });
        }

        /// <summary>
        /// Every template the activation code gives access to, with its current version.
        /// </summary>
        public List<VerifiedSchema> GetCertificateSchemasForRegistration(TVerifiedTemplate.eTemplateType type, bool onlyPublished, bool includeData, string activationCode)
        {
            return PostSchemaRequest("templates/registration", new CertificateSchemaRequest
            {
                TemplateType = type,
                OnlyPublished = onlyPublished,
                IncludeData = includeData,
                ActivationCode = activationCode
            });
        }

        /// <summary>
        /// One template with its schema data; an empty one (ServerID 0) when the service does not
        /// know the GUID.
        /// </summary>
        public VerifiedSchema GetSingleCert(string schemaGuid, string clientVersion, bool onlyPublished)
        {
            RestRequest request = new RestRequest("templates/template", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(new CertificateSchemaRequest { SchemaGUID = schemaGuid, ClientVersion = clientVersion, OnlyPublished = onlyPublished, IncludeData = true });

            return Execute<VerifiedSchema>(request) ?? new VerifiedSchema();
        }

        /// <summary>
        /// The template category tree.
        /// </summary>
        public CategorySchema GetCategories()
        {
            RestRequest request = new RestRequest("templates/categories", Method.GET);

            return Execute<CategorySchema>(request);
        }

        /// <summary>
        /// The fuse and breaker table of the MaxZs calculator; null when the service has none.
        /// </summary>
        public FuseAndBreakerCollection GetBreakerData()
        {
            RestRequest request = new RestRequest("templates/breakers", Method.GET);

            return Execute<FuseAndBreakerCollection>(request);
        }

        /// <summary>
        /// The system lookups of the cert tools (wiring, instruments, observations...); null
        /// when the service has none.
        /// </summary>
        public List<SystemCertLookupItem> GetCertToolData()
        {
            RestRequest request = new RestRequest("templates/certtools", Method.GET);

            return Execute<List<SystemCertLookupItem>>(request);
        }

        /// <summary>
        /// The template maps missing from, or newer than, the maps listed in the request.
        /// </summary>
        public List<CertificateMap> GetCertificateTemplateMaps(TemplateMappingUpdateRequest updateRequest)
        {
            RestRequest request = new RestRequest("templates/maps", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(updateRequest);

            return Execute<List<CertificateMap>>(request) ?? new List<CertificateMap>();
        }

        /// <summary>
        /// The certificate number orders the customer placed.
        /// </summary>
        public CertificateNumbersResponse GetCertificateOrders(CertificateNumbersRequest numbersRequest)
        {
            RestRequest request = new RestRequest("orders/list", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(numbersRequest);

            return Execute<CertificateNumbersResponse>(request);
        }

        /// <summary>
        /// One certificate number order.
        /// </summary>
        public DownloadOrderResponse DownloadOrder(DownloadOrderRequest orderRequest)
        {
            RestRequest request = new RestRequest("orders/download", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(orderRequest);

            return Execute<DownloadOrderResponse>(request);
        }

        /// <summary>
        /// Tells the service how the download of an order's numbers went.
        /// </summary>
        public bool SendOrderRecipt(DownloadRecieptRequest receipt)
        {
            return PostAccepted("orders/receipt", receipt);
        }

        private List<VerifiedSchema> PostSchemaRequest(string resource, CertificateSchemaRequest body)
        {
            RestRequest request = new RestRequest(resource, Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(body);

            return Execute<List<VerifiedSchema>>(request) ?? new List<VerifiedSchema>();
        }
    }
}
