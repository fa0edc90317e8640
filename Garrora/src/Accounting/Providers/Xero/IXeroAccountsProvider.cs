/*
 * Extends IAccountsProvider with Xero tracking categories, all addresses, and a customer name
 * lookup.
 */
using System.Collections.Generic;

using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.XeroShared;

namespace Garrora.Accounting.Providers.Xero
{
    public interface IXeroAccountsProvider : IAccountsProvider
    {
        List<IXeroTracking> GetTracking();
        List<IBusinessAddress> GetALLAddresses();
        bool CustomerNameExists(string name);
    }
}
