/*
 * Holds one customer or supplier address behind IBusinessAddress, filled from a Sage record passed
 * in as dynamic. Both populate methods copy the five address lines into the Address the
 * constructor creates, turn the address number and tax code ID into strings, and map the address
 * type through SageAccountsProvider.GetAddressType. Members of the dynamic record are resolved
 * only at runtime, so a renamed or missing member fails when the method runs, not when it
 * compiles.
 */
using System;
using System.Runtime.Serialization.Json;

using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Sage50
{
    internal class SageBusinessAddress : IBusinessAddress
    {
        #region IBusinessAddress Members

        /// <summary>
        /// Neither populate method sets this, so it stays null unless a caller assigns it.
        /// </summary>
        public Guid? Guid { get; set; }

        public Address Address { get; set; }

        public string Id { get; set; }

        public Address.AddressType AddressType { get; set; }

        public string ContactName { get; set; }

        public string Country { get; set; }

        public string CountryCode { get; set; }

        public string CustomerRef { get; set; }

        public string Description { get; set; }

        public string Email { get; set; }

        public string Fax { get; set; }

        public string Name { get; set; }

        public string Notes { get; set; }

        public string Role { get; set; }

        public string TaxCode { get; set; }

        public string Telephone { get; set; }

        public string Telephone2 { get; set; }

        public string VatNumber { get; set; }

        /// <summary>
        /// Also left unset by both populate methods.
        /// </summary>
        public string DefaultNominal { get; set; }

        #endregion

        public SageBusinessAddress()
        {
            // Created here so the populate methods can write address lines straight away without
            // checking for null.
            Address = new Address();
        }

        public void PopulateFromSageCustomerRecord(dynamic ca)
        {
            Address.Line1 = ca.AddressLine1;
            Address.Line2 = ca.AddressLine2;
            Address.Line3 = ca.AddressLine3;
            Address.Line4 = ca.AddressLine4;
            Address.Line5 = ca.AddressLine5;

            // The address number becomes text, so 3 is stored as "3".
            Id = ca.AddressNumber.ToString();

            AddressType = SageAccountsProvider.GetAddressType(ca.AddressType);

            ContactName = ca.Contact;
            Country = ca.Country.Name;
            CountryCode = ca.Country.Code;
            // Holds the reference of the customer that owns this address.
            CustomerRef = ca.Customer.Reference;
            Description = ca.Description;
            Email = ca.EMail;
            Fax = ca.Fax;
            Name = ca.Name;
            Notes = ca.Notes;
            Role = ca.Role;
            // Read through the linked tax code record, so a record without one throws here.
            TaxCode = ca.TaxCode.TaxCodeID.ToString();
            Telephone = ca.Telephone;
            Telephone2 = ca.Telephone2;
            VatNumber = ca.VatNumber;
        }

        public void PopulateFromSageSupplierRecord(dynamic sa)
        {
            Address.Line1 = sa.AddressLine1;
            Address.Line2 = sa.AddressLine2;
            Address.Line3 = sa.AddressLine3;
            Address.Line4 = sa.AddressLine4;
            Address.Line5 = sa.AddressLine5;

            Id = sa.AddressNumber.ToString();

            AddressType = SageAccountsProvider.GetAddressType(sa.AddressType);
            ContactName = sa.Contact;
            Country = sa.Country.Name;
            CountryCode = sa.Country.Code;
            // For suppliers the same CustomerRef property holds the supplier's reference.
            CustomerRef = sa.Supplier.Reference;
            Description = sa.Description;
            Email = sa.EMail;
            Fax = sa.Fax;
            Name = sa.Name;
            Notes = sa.Notes;
            Role = sa.Role;
            TaxCode = sa.TaxCode.TaxCodeID.ToString();
            Telephone = sa.Telephone;
            Telephone2 = sa.Telephone2;
            VatNumber = sa.VatNumber;
        }
    }
}
