/*
 * Carries the contact, tax, currency and address details of one trading party behind
 * IBusinessAddress, and QBOCustomerAddress fills it from a QuickBooks customer. Structured
 * addresses go into the Addresses list, and the single Address property, the contact fields and
 * the name parts sit alongside it.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOBusinessAddress : Garrora.Accounting.Interfaces.IBusinessAddress
    {        
        /// <summary>
        /// The list is created here, and the private setter lets no one else replace it, so
        /// Addresses is never null and callers can add to it straight away.
        /// </summary>
        public QBOBusinessAddress()
        {
            Addresses = new List<QBOAddressItem>();
        }
        public Guid? Guid { get; set; }
        public Address Address { get; set; }
        public List<QBOAddressItem> Addresses { get; private set; }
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
        /// <summary>
        /// A day count taken from a term's DueDays entry; it stays 0 when no such entry parses.
        /// </summary>
        public int Terms { get; set; }
        public eCompanyType CompanyType { get; set; }
        public enum eCompanyType
        {
            Company,
            Person
        }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Title { get; set; }
        public string CurrencyCode { get; set; }
    }
}
