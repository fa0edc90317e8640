/*
 * Describes a lookup as an ordered list of query steps, each naming a query key and mapping
 * database columns onto certificate properties. CreateCompanyAddress builds the stock two-step
 * company and address lookup.
 */
namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class LookupProcess
    {
        public List<LookupStep> Steps { get; set; }
        /// <summary>
        /// Both this value and PrimaryStepDisplay are left out of XML and JSON output, so they live
        /// only in memory and come back as defaults after a round trip.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public int PrimaryStepID { get; set; }
        [XmlIgnore]
        [JsonIgnore]
        public string PrimaryStepDisplay { get; set; }

        public LookupProcess()
        {
            Steps = new List<LookupStep>();
        }

        public static LookupProcess CreateCompanyAddress()
        {
            // Steps are added company first, then address; the address step maps two columns where
            // the company step maps one.
            LookupProcess lp = new LookupProcess();

            // 1st Step: CompanyLookup query
            LookupStep s1 = new LookupStep() { DisplayName = "DisplayName", QueryKey = "CompanyLookup" };
            s1.Map.Add(new DbPropertyToCertPropertyMapper() { CertProperty = "CompanyName", DBProperty = "CompanyName" });

            // 2nd Step: AddressLookup query and mappings
            LookupStep s2 = new LookupStep() { DisplayName = "DisplayName", QueryKey = "AddressLookup" };
            s2.Map.Add(new DbPropertyToCertPropertyMapper() { CertProperty = "LocationAddress", DBProperty = "AddressOneLine" });
            s2.Map.Add(new DbPropertyToCertPropertyMapper() { CertProperty = "LocationPostcode", DBProperty = "Postcode" });

            lp.Steps.Add(s1);
            lp.Steps.Add(s2);

            return lp;
        }
    }
}
