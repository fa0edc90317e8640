/*
 * Returns whether a set of site grouping IDs is allowed under remote site isolation.
 */
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IRemoteSiteIsolation
    {
        bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings);
    }
}
