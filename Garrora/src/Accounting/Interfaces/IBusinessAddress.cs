using System;

namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Provides an Address object which stores the current Garrora address formatted to be compatable with accounts providers.
    /// </summary>
    public interface IBusinessAddress
    {
        /// <summary>
        /// Nullable, so an address can exist without a Guid.
        /// </summary>
        Nullable<Guid> Guid { get; set; }
        Address Address { get; set; }
        /// <summary>
        /// Id is a string held alongside the Guid, and the two are set independently.
        /// </summary>
        string Id { get; set; }
        Address.AddressType AddressType { get; set; }
        string ContactName { get; set; }
        string Country { get; set; }
        string CountryCode { get; set; }
        string CustomerRef { get; set; }
        string Description { get; set; }
        string Email { get; set; }
        string Fax { get; set; }
        string Name { get; set; }
        string Notes { get; set; }
        string Role { get; set; }
        string TaxCode { get; set; }
        string Telephone { get; set; }
        string Telephone2 { get; set; }
        string VatNumber { get; set; }
    }
}
