/*
 * Describes a customer account record with address, contact details, analysis fields, terms,
 * department, currency, and default nominal and tax codes.
 */
namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Represents a customer account
    /// </summary>
    public interface ISalesRecord
    {
        string AccountReference { get; set; }
        string Name { get; set; }
        Address Address { get; set; }
        /// <summary>
        /// Only the customer record has a separate delivery address; IPurchaseRecord has a single
        /// address.
        /// </summary>
        Address DeliveryAddress { get; set; }
        string Telephone { get; set; }
        string Fax { get; set; }
        string Email { get; set; }
        string ContactName { get; set; }
        string DefaultTaxCode { get; set; }
        string Analysis1 { get; set; }
        string Analysis2 { get; set; }
        string Analysis3 { get; set; }
        string Terms { get; set; }
        string DefaultNominalCode { get; set; }
        string VatRegistrationNumber { get; set; }
        string CountryCode { get; set; }
        string Department { get; set; }
        string Currency { get; set; }

        bool SaveAsNew();
    }
}
