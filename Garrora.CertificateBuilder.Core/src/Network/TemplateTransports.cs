using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// What a template call asks the vendor service for: the licence, the pack, the template or
    /// the templates already held, and whether published templates alone and their schema data
    /// are wanted.
    /// </summary>
    public class CertificateSchemaRequest
    {
        public string ActivationCode { get; set; }
        public string PackGuid { get; set; }
        public int GroupID { get; set; }
        public string SchemaGUID { get; set; }
        public TVerifiedTemplate.eTemplateType TemplateType { get; set; } = TVerifiedTemplate.eTemplateType.All;
        public bool OnlyPublished { get; set; }
        public bool IncludeData { get; set; }
        public string ClientVersion { get; set; }
        public List<SchemaVersionData> CurrentVersions { get; set; } = new List<SchemaVersionData>();
    }

    /// <summary>
    /// A template held locally, by GUID and version.
    /// </summary>
    public class SchemaVersionData
    {
        public string SchemaGUID { get; set; }
        public int SchemaVersion { get; set; }
    }

    /// <summary>
    /// A pack of templates the service offers; GroupID is the customer certificate group it
    /// belongs to.
    /// </summary>
    public class CertificatePack
    {
        public string PackGuid { get; set; }
        public string PackTitle { get; set; }
        public string BaseColourHex { get; set; }
        public int GroupID { get; set; }
    }

    /// <summary>
    /// A template as the service sends it; SchemaDataString is the schema itself (only sent when
    /// asked for) and ServerID the service's own key (0 when it does not know the template).
    /// </summary>
    public class VerifiedSchema
    {
        public int ServerID { get; set; }
        public string SchemaGUID { get; set; }
        public string Description { get; set; }
        public string ShortCode { get; set; }
        public int SchemaVersion { get; set; }
        public TVerifiedTemplate.eTemplateType TemplateType { get; set; }
        public string CategoryID { get; set; }
        public bool Published { get; set; }
        public string BaseColourHex { get; set; }
        public int GroupID { get; set; }
        public string PackGuid { get; set; }
        public string SchemaDataString { get; set; }

        /// <summary>
        /// The version a certificate made from this template is created with.
        /// </summary>
        public int VersionNumber
        {
            get { return SchemaVersion; }
        }
    }

    /// <summary>
    /// The template category tree as the service sends it.
    /// </summary>
    public class CategorySchema
    {
        public class Category
        {
            public string CategoryID { get; set; }
            public string ParentCategoryID { get; set; }
            public string Description { get; set; }
        }

        public List<Category> Categories { get; set; } = new List<Category>();

        /// <summary>
        /// Writes the categories to the local table: a known CategoryID is updated, a new one
        /// added. Nothing is written when the service sent no categories.
        /// </summary>
        public static void UpdateDatabase(CategorySchema schema)
        {
            if (schema == null)
            {
                return;
            }

            List<TVerifiedTemplateCategory> current = TVerifiedTemplateCategory.GetList(true);
            foreach (Category c in schema.Categories)
            {
                TVerifiedTemplateCategory local = current.Find(o => o.CategoryID == c.CategoryID);
                if (local == null)
                {
                    local = new TVerifiedTemplateCategory();
                    local.CategoryID = c.CategoryID;
                    local.ParentCategoryID = c.ParentCategoryID;
                    local.Description = c.Description;
                    local.Add();
                    local.Update();
                    current.Add(local);
                }
                else if (local.ParentCategoryID != c.ParentCategoryID || local.Description != c.Description)
                {
                    local.ParentCategoryID = c.ParentCategoryID;
                    local.Description = c.Description;
                    local.Update();
                }
            }
        }
    }

    /// <summary>
    /// Who asks for the certificate number orders.
    /// </summary>
    public class CertificateNumbersRequest
    {
        public string CompanyName { get; set; }
        public string NICECICAccountNumber { get; set; }
        public string ProductCode { get; set; }
        public int RequestVersion { get; set; }
    }

    /// <summary>
    /// The certificate number orders of the customer.
    /// </summary>
    public class CertificateNumbersResponse
    {
        public List<Data_Classes.MSoapOrder> Orders { get; set; } = new List<Data_Classes.MSoapOrder>();
    }

    /// <summary>
    /// Who asks for which certificate number order.
    /// </summary>
    public class DownloadOrderRequest : CertificateNumbersRequest
    {
        public int OrderID { get; set; }
    }

    public class DownloadOrderResponse
    {
        public Data_Classes.MSoapOrder Order { get; set; }
    }

    /// <summary>
    /// How the numbers of an order were made on this machine.
    /// </summary>
    public class DownloadRecieptRequest
    {
        public enum eReciptStatus
        {
            Pending,
            Success,
            Failed,
            FailAlreadyPresent
        }

        public int OrderID { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string DatabaseGUID { get; set; }
        public eReciptStatus Status { get; set; }
    }
}

namespace Garrora.CertificateBuilder.Core.Network.CertificateTemplateMappingTransports
{
    /// <summary>
    /// A template map held locally, by GUID and version.
    /// </summary>
    public class TemplateMap
    {
        public string MapGUID { get; set; }
        public int MapVersion { get; set; }
    }

    /// <summary>
    /// The template maps held locally, so the service sends only missing or newer ones.
    /// </summary>
    public class TemplateMappingUpdateRequest
    {
        public List<TemplateMap> Maps { get; set; } = new List<TemplateMap>();
    }
}
