/*
 * A plain property bag that serves as both a customer address and a business address, holding
 * identity, contact, tax and personal-name fields with no behaviour of its own.
 */
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.QuickBooks
{
    public class QBBusinessAddress : ICustomerAddress, IBusinessAddress
    {
        #region IBusinessAddress Members

        public System.Nullable<System.Guid> Guid { get; set; }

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

        public eCompanyType CompanyType { get; set; }

        public string Salutation { get; set; }

        public string FirstName { get; set; }

        public string Surname { get; set; }

        #endregion

        /// <summary>
        /// Address starts non-null, so callers can read or set its lines straight after
        /// construction. Every other property starts null or at its default.
        /// </summary>
        public QBBusinessAddress()
        {
            Address = new Address();
        }
    }
}
