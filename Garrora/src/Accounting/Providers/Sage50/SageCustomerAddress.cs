/*
 * Exposes the inherited Sage business address as a customer address, adding no members of its own.
 */
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Sage50
{
    internal class SageCustomerAddress : SageBusinessAddress, ICustomerAddress
    {
        public SageCustomerAddress()
        {

        }
    }
}
