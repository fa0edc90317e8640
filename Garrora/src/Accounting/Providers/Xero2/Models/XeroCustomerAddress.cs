/*
 * Adds no members; the XeroBusinessAddress data also satisfies ICustomerAddress.
 */
using Xero.NetStandard.OAuth2.Model.Accounting;

using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class XeroCustomerAddress : XeroBusinessAddress, ICustomerAddress
    {
    }
}
