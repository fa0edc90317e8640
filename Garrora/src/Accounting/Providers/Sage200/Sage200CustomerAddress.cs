using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Sage200
{
    /// <summary>
    /// A Sage 200 customer address; the business address of the Sage 50 provider with the
    /// account's default tax code, which is its tax code.
    /// </summary>
    internal class Sage200CustomerAddress : Sage50.SageBusinessAddress, ICustomerAddress
    {
        public string DefaultTaxCode
        {
            get { return TaxCode; }
            set { TaxCode = value; }
        }
    }

    /// <summary>
    /// A Sage 200 supplier address; Supplier holds the supplier's account reference.
    /// </summary>
    internal class Sage200SupplierAddress : Sage50.SageBusinessAddress, ISupplierAddress
    {
        public object Supplier
        {
            get { return CustomerRef; }
            set { CustomerRef = value as string; }
        }

        public string DefaultTaxCode
        {
            get { return TaxCode; }
            set { TaxCode = value; }
        }
    }
}
