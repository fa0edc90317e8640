/*
 * Describes a supplier account record with its address, contact details, three analysis fields,
 * terms, department, currency, and default nominal and tax codes.
 */
namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Represents a supplier account
    /// </summary>
    public interface IPurchaseRecord
    {
        string AccountReference { get; set; }
        string Name { get; set; }
        Address Address { get; set; }
        string Telephone { get; set; }
        string Fax { get; set; }
        string Email { get; set; }
        string ContactName { get; set; }
        string Analysis1 { get; set; }
        string Analysis2 { get; set; }
        string Analysis3 { get; set; }
        string Terms { get; set; }
        string DefaultNominalCode { get; set; }
        string VatRegistrationNumber { get; set; }
        string CountryCode { get; set; }
        string DefaultTaxCode { get; set; }
        string Department { get; set; }
        string Currency { get; set; }

        /// <summary>
        /// Takes no arguments and creates the record from the properties already set; it returns a
        /// bool result.
        /// </summary>
        bool SaveAsNew();
    }
}
