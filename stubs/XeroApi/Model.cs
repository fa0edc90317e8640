// Stand-in for Xero.Api (the Xero API SDK for private OAuth1 applications), which can't be
// restored here. Only the members Garrora's Xero providers call: the organisation and address
// contracts, and their coded values.
using System;

namespace Xero.Api.Core.Model.Types
{
    public enum AddressType
    {
        POBox,
        Street,
        Delivery
    }
}

namespace Xero.Api.Core.Model
{
    using Xero.Api.Core.Model.Types;

    public interface IAddress
    {
        AddressType AddressType { get; set; }
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string AddressLine3 { get; set; }
        string AddressLine4 { get; set; }
        string City { get; set; }
        string Region { get; set; }
        string PostalCode { get; set; }
        string Country { get; set; }
        string AttentionTo { get; set; }
    }

    public interface IOrganisation
    {
        string Name { get; set; }
        string LegalName { get; set; }
        string ShortCode { get; set; }
        bool? PaysTax { get; set; }
        string OrganisationType { get; set; }
        bool? IsDemoCompany { get; set; }
        string BaseCurrency { get; set; }
        string ApiKey { get; set; }
        string CountryCode { get; set; }
        string TaxNumber { get; set; }
        int? FinancialYearEndDay { get; set; }
        int? FinancialYearEndMonth { get; set; }
        DateTime? PeriodLockDate { get; set; }
        DateTime? EndOfYearLockDate { get; set; }
        DateTime? CreatedDateUtc { get; set; }
        string Timezone { get; set; }
        string LineOfBusiness { get; set; }
        string RegistrationNumber { get; set; }
    }
}
