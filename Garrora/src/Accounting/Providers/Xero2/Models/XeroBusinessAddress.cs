/*
 * Carries a business contact's details for IBusinessAddress: a nullable Guid alongside a string
 * Id, an Address object with its own separate AddressType, and contact fields such as name, email,
 * telephones, tax code and VAT number. Nothing is initialised, so Address and every string stay
 * null until a caller sets them.
 */
using System;
using Garrora.Accounting.Interfaces;

using Xero.NetStandard.OAuth2.Model.Accounting;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class XeroBusinessAddress : IBusinessAddress
    {
        public Guid? Guid { get; set; }

        public Address Address { get; set; }

        public Address.AddressType AddressType { get; set; }
        public string ContactName { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string CustomerRef { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public string Role { get; set; }
        public string TaxCode { get; set; }
        public string Telephone { get; set; }
        public string Telephone2 { get; set; }
        public string VatNumber { get; set; }

        public XeroBusinessAddress()
        {
        }
    }
}
