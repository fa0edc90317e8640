using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    /// <summary>
    /// Adds the supplier to the business address, so the type also satisfies the supplier
    /// address interface.
    /// </summary>
    public class XeroSupplierAddress : XeroBusinessAddress, ISupplierAddress
    {
        public object Supplier { get; set; }
    }
}
