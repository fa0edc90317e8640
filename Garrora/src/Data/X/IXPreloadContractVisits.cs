/*
 * Exposes a list of XContractVisit records through a preload property.
 */
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public interface IXPreloadContractVisits
    {
        List<XContractVisit> ContractVisits_FORPRELOAD { get; }
    }
}
