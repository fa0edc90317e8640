/*
 * Extends the business address with an untyped Supplier reference for ISupplierAddress.
 */
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Xero.Models
{
    public class XeroSupplierAddress : XeroBusinessAddress, ISupplierAddress
    {
        public object Supplier { get; set; }
    }
}
