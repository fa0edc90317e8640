using RestSharp;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// The vendor service's CSV import mappings: the index for a flavour and each mapping file.
    /// </summary>
    public partial class RestHelper
    {
        /// <summary>
        /// The index of the mappings published for the flavour; null when the service has none or
        /// can't be reached, so the callers fall back on the mappings stored here.
        /// </summary>
        public CsvImportMappingIndex GetCsvImportMappingsIndex(CsvImportMappingIndexRequest request)
        {
            RestRequest restRequest = new RestRequest("csvimport/mappings", Method.POST);
            restRequest.JsonSerializer = new RestSerialisation();
            restRequest.AddJsonBody(request);

            try
            {
                return Execute<CsvImportMappingIndex>(restRequest);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The mapping kept in the named file; null when the service does not hold it.
        /// </summary>
        public CsvImportMapping GetCsvImportMapping(CsvImportMappingRequest request)
        {
            RestRequest restRequest = new RestRequest("csvimport/mapping", Method.POST);
            restRequest.JsonSerializer = new RestSerialisation();
            restRequest.AddJsonBody(request);

            return Execute<CsvImportMapping>(restRequest);
        }
    }
}
