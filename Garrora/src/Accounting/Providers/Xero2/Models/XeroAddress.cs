/*
 * Holds plain address data for IAddress: an address type, four free-text lines, city, region,
 * postal code, country and an attention-to name, all settable with no defaults.
 */
using Xero.Api.Core.Model;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class XeroAddress : IAddress
    {
        public global::Xero.Api.Core.Model.Types.AddressType AddressType { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string AttentionTo { get; set; }
    }
}
