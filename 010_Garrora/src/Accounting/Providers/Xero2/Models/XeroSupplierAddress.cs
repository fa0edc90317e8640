using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.Temp;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    /// <summary>
    /// Adds nothing to the business address; it exists so the type also satisfies the supplier
    /// address interface.
    /// </summary>
    public class XeroSupplierAddress : XeroBusinessAddress, ISupplierAddress
    {
    }
}
