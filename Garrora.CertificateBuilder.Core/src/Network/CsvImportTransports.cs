using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// Asks the vendor service for the index of the CSV import mappings published for a product
    /// flavour.
    /// </summary>
    public class CsvImportMappingIndexRequest
    {
        public global::Core.eMinorFlavour MinorFlavour { get; set; }

        public CsvImportMappingIndexRequest(global::Core.eMinorFlavour minorFlavour)
        {
            MinorFlavour = minorFlavour;
        }
    }

    /// <summary>
    /// Asks the vendor service for one CSV import mapping by the name of its file on the server.
    /// </summary>
    public class CsvImportMappingRequest
    {
        public string FileName { get; set; }

        public CsvImportMappingRequest(string fileName)
        {
            FileName = fileName;
        }
    }

    /// <summary>
    /// The mappings the vendor service publishes for a flavour, one descriptor each.
    /// </summary>
    public class CsvImportMappingIndex
    {
        public List<CsvImportMappingDescriptor> Descriptors { get; set; } = new List<CsvImportMappingDescriptor>();
    }

    /// <summary>
    /// A certificate template that a mapping was verified against, by its short code.
    /// </summary>
    public class VerifiedTemplateModel
    {
        public string ShortCode { get; set; }
    }

    /// <summary>
    /// What identifies a mapping in the index: its GUID, its file on the server, when it last
    /// changed and the templates it was verified against.
    /// </summary>
    public class CsvImportMappingDescriptor
    {
        public string MappingGUID { get; set; }
        public string FileName { get; set; }
        public DateTime DateModified { get; set; }
        public List<VerifiedTemplateModel> VerifiedTemplateModels { get; set; } = new List<VerifiedTemplateModel>();
    }

    /// <summary>
    /// A CSV import mapping as the vendor service hands it out; it is stored whole, as JSON, in an
    /// auxiliary data record. The parts of it that the import reads stay as the service sent them.
    /// </summary>
    public class CsvImportMapping
    {
        public string MappingGUID { get; set; }
        public string FileName { get; set; }
        public DateTime DateModified { get; set; }
        public List<VerifiedTemplateModel> VerifiedTemplateModels { get; set; } = new List<VerifiedTemplateModel>();

        [JsonExtensionData]
        public IDictionary<string, JToken> MappingData { get; set; }

        public CsvImportMappingDescriptor GetDescriptor()
        {
            return new CsvImportMappingDescriptor
            {
                MappingGUID = MappingGUID,
                FileName = FileName,
                DateModified = DateModified,
                VerifiedTemplateModels = VerifiedTemplateModels
            };
        }
    }
}
